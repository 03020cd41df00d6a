/*
 * Static helpers on the partial class sysFun: they fill global lookup lists, set customer refresh
 * flags, filter customer and supplier combo boxes as keys are pressed, produce the next unused
 * employee, goods, customer or supplier code, check codes for duplicates, open web pages, run an
 * update check and load customers or suppliers into global collections. Each code generator reads
 * a per-owner counter row and picks a starting number. It then queries the main table until a
 * candidate is unused and writes the number back only if it changed, updating the row if it
 * existed and inserting it otherwise. Most methods catch every exception, show its message in a
 * MessageBox and return their default (null or false). AutoUpdate and its event handler share
 * once-only flags in gVar.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using System.Diagnostics;
using System.Net;

/**
 * 功能：避免函数之间的重复调用，全部放置在一个单独的函数类中，从而提高效率。
 *  以及许多系统运作中常见的功能
 */
namespace seltalor.MyClass
{
    partial class sysFun
    {
        /// <summary>
        /// Rebuilds four global id/text lists from scratch. Each list is cleared first, so calling
        /// this again replaces the entries instead of appending duplicates.
        /// </summary>
        public static void LoadIDText()
        {
            try
            {
                gVar.lstSalesOrderStatus.Clear();
                // The null/null entry at index 0 gives the sales order status list a blank choice
                // ahead of the real statuses.
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = null, text = null });
                // Ids are the status constants turned into text, by ToString() here and by
                // concatenation with "" below. Both give the constant's string form, so any code
                // that matches these ids compares text.
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_STARTED_YET.ToString(), text = gFun.ReadTextFromLanguage("10552") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_PARTLY_DONE + "", text = gFun.ReadTextFromLanguage("10553") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_DONE + "", text = gFun.ReadTextFromLanguage("10554") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_DONE + "", text = gFun.ReadTextFromLanguage("10555") });

                
                // The quotation status list has the same blank first entry and only two real
                // statuses.
                gVar.lstQtnStatus.Clear();
                gVar.lstQtnStatus.Add(new IDTextClass { id = null, text = null });
                gVar.lstQtnStatus.Add(new IDTextClass { id = gConst.QTN_STATUS_QUOTED.ToString(), text = gFun.ReadTextFromLanguage("10568") });
                gVar.lstQtnStatus.Add(new IDTextClass { id = gConst.QTN_STATUS_CANCEL + "", text = gFun.ReadTextFromLanguage("10570") });


                // The purchase order list uses the same four status constants as the sales order
                // list, but with its own language text ids.
                gVar.lstPOStatus.Clear();
                gVar.lstPOStatus.Add(new IDTextClass { id = null, text = null });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_STARTED_YET.ToString(), text = gFun.ReadTextFromLanguage("10573") });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_PARTLY_DONE + "", text = gFun.ReadTextFromLanguage("10574") });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_DONE + "", text = gFun.ReadTextFromLanguage("10575") });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_DONE + "", text = gFun.ReadTextFromLanguage("10576") });


                // Page sizes have equal id and text and no blank entry, so a page size can always
                // be chosen from the list.
                gVar.lstRowsPerPage.Clear();
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "10", text = "10" });
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "20", text = "20" });
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "50", text = "50" });
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "100", text = "100" });
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "200", text = "200" });
                gVar.lstRowsPerPage.Add(new IDTextClass { id = "500", text = "500" });

            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }

        /// <summary>
        /// Sets every customer-related reload and refresh flag to the one value passed in. Passing
        /// true marks all customer-dependent screens and lists as stale. LoadCSToCollectionFromDB
        /// sets only NeedReloadCustomerComboBox back to false after it reloads customers; the other
        /// flags keep the value written here.
        /// </summary>
        public static void SetFlagOfCustomer(bool blnNeedRefresh)
        {
            try
            {
                gVar.NeedReloadCustomerComboBox = blnNeedRefresh;
                gVar.NeedReloadCustomerGrid = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Customer = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Qtn = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SO = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SO_FOLLOW_UP = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Invoice = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SalesReturn = blnNeedRefresh;
                gVar.NeedRefreshCustomer_CustomerStatement = blnNeedRefresh;
                gVar.NeedRefreshCustomer_CustomerDue = blnNeedRefresh;
                gVar.NeedRefreshCustomer_GrossProfit = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ReceivePayment = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ExclusivePrice = blnNeedRefresh;

                gVar.NeedRefreshCustomer_QtnList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SOList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_InvoiceList = blnNeedRefresh;
                gVar.NeedRefreshCustomer_SalesQtyReport = blnNeedRefresh;
                gVar.NeedRefreshCustomer_Sold = blnNeedRefresh;
                gVar.NeedRefreshCustomer_ReceivePaymentQuery = blnNeedRefresh;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// The same filtering for a list of CustomerClass: same as
        /// SysFunction.SearchCustomerSupplierOnComboBox.
        /// </summary>
        public static void SearchCustomerSupplierOnComboBox(object sender, KeyEventArgs e, ObservableCollection<CustomerClass> colCS)
        {
            // The CustomerClass overload only forwards to SysFunction; the CSClass overload below
            // is the one implemented in this class.
            SysFunction.SearchCustomerSupplierOnComboBox(sender, e, colCS);
        }

        /// <summary>
        /// Key handler that filters a ComboBox over colCS as the user types. Keys are split into
        /// two groups. The first group is navigation, modifier and function keys, plus Down in most
        /// cases; these are left to the ComboBox (Handled = false). Every other key, such as a
        /// character, Return or Back, sets blnCancel. The event is then handled here and the list
        /// is rebuilt from the current text. colCS itself is never modified; a filtered copy is
        /// bound instead.
        /// </summary>
        public static void SearchCustomerSupplierOnComboBox(object sender, KeyEventArgs e, ObservableCollection<CSClass> colCS)
        {
            string strKeyword;
            bool blnCancel = false;
            try
            {
                // The sender is expected to be the ComboBox whose text is being typed.
                ComboBox cbo = sender as ComboBox;
                // The keyword is trimmed and lowercased, and record fields are lowercased before
                // comparison, so matching ignores case and surrounding spaces. For example, typing
                // " ab " matches a name "ABC Ltd".
                strKeyword = cbo.Text.Trim().ToLower();

                //下箭头
                if (e.Key == Key.Down)
                {
                    // Down with empty text and an empty list opens the drop-down and counts as a
                    // filtering key, so the full collection is bound below.
                    if ((strKeyword == null || (strKeyword != null && strKeyword.Length <= 0)) && cbo.Items.Count <= 0)
                    {
                        if (!cbo.IsDropDownOpen)
                        {
                            cbo.IsDropDownOpen = true;
                        }
                        blnCancel = true;
                    }
                    else if (cbo.IsDropDownOpen==true&&cbo.SelectedItem == null && cbo.Items.Count > 0)
                    {
                        // Down on an open drop-down with items but nothing selected selects the
                        // first item. Down in any other state is left to the ComboBox.
                        cbo.SelectedIndex = 0;
                    }
                }
                else
                {
                    //箭头键  +  ctrl + escape + number lock + insert + next + prior + tab
                    if (e.Key != Key.Up && e.Key != Key.Left && e.Key != Key.Right
                        && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl  && e.Key != Key.Escape
                        && e.Key != Key.NumLock && e.Key != Key.Insert  && e.Key != Key.Next
                        && e.Key != Key.Prior && e.Key != Key.Tab

                        //caps lock / SHIFT组合钮的左键 / SHIFT组合钮的右键 / ctrl组合钮的左键 / ctrl组合钮的右键 / 左alt键 / 右alt键
                        &&  e.Key != Key.Capital && e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl  && e.Key != Key.LeftAlt && e.Key != Key.RightAlt
                        ) 
                    {
                        //功能键 F1-F24
                        if (e.Key < Key.F1 || e.Key > Key.F24)
                        {
                            // Any key not in the exclusion list above and outside F1–F24 is
                            // treated as a text edit. The range test relies on F1 through F24
                            // being consecutive values of the WPF Key enum.
                            blnCancel = true;
                        }
                    }
                }

                if (blnCancel)
                {
                    // Marking the event handled stops the ComboBox from also acting on the key
                    // after the list has been rebound here.
                    e.Handled = true;
                    if ((strKeyword == null || (strKeyword != null && strKeyword.Length <= 0)))
                    {
                        // With empty text, the full collection is rebound only when the item count
                        // differs, meaning a filtered list is showing. Setting ItemsSource to null
                        // first forces the binding to refresh.
                        if (cbo.Items.Count != colCS.Count)
                        {
                            cbo.ItemsSource = null;
                            cbo.ItemsSource = colCS;
                        }
                        // Return on empty text only opens the drop-down, so the user can pick from
                        // the full list.
                        if (e.Key == Key.Return)
                        {
                            if (!cbo.IsDropDownOpen)
                            {
                                cbo.IsDropDownOpen = true;
                            }
                        }
                    }
                    else
                    {

                        // A fresh collection is built on each keystroke, so previous filter
                        // results are discarded and colCS is left untouched.
                        ObservableCollection<CSClass> colTemp = new ObservableCollection<CSClass>();
                        colTemp.Clear();


                        foreach (CSClass rec in colCS)
                        {
                            if (rec != null)
                            {
                                // Records whose name, code or contact_combanation is null are left
                                // out of the filtered list, even when another field would match.
                                if (rec.name != null && rec.code != null && rec.contact_combanation != null)
                                {
                                    // A record matches when the keyword is a substring of any of
                                    // four fields: name, contact combination, code, or
                                    // code_and_name. For example, keyword "0012" matches code
                                    // "C0012", and "138" matches a contact combination such as
                                    // "13800|...".
                                    if ((rec.name.ToLower().Contains(strKeyword) || rec.contact_combanation.ToLower().Contains(strKeyword) || rec.code.ToLower().Contains(strKeyword) || rec.code_and_name.ToLower().Contains(strKeyword)))

                                    {
                                        colTemp.Add(rec);
                                    }
                                }
                            }
                        }


                        // The ComboBox now shows only the matches; with no matches its list is
                        // empty.
                        cbo.ItemsSource = colTemp;
                        if (e.Key == Key.Return)
                        {
                            // On Return, exactly one match is selected and the drop-down closes.
                            // Zero or several matches open the drop-down instead, so the user can
                            // choose.
                            if (colTemp.Count == 1)
                            {
                                cbo.SelectedIndex = 0;
                                cbo.IsDropDownOpen = false;
                            }
                            else
                            {
                                if (!cbo.IsDropDownOpen)
                                {
                                    cbo.IsDropDownOpen = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Keys outside the filtering group keep their normal ComboBox behaviour.
                    e.Handled = false;
                }
            }

            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }



        /// <summary>
        /// Returns the next unused employee code, or null if any step throws. Numbers up to 999 are
        /// zero-padded to three digits, and later ones are plain. For example, with counter 7 and
        /// employees "007" and "008" present, it probes 007, then 008, then 009. It returns "009"
        /// and stores 9.
        /// </summary>
        public static string GetNewEmployeeCode()
        {
            string strSQL;
            string strMaxNumber;
            string strCode = null;
            string strCandidateCode = null;
            bool blnIsEdit = true;
            try
            {
                // max() yields an empty value when the owner has no counter row. That case starts
                // at 1 and clears blnIsEdit, so the counter is later inserted rather than updated.
                strSQL = " select max(max_number) as max_number from max_employee_code  where owner_id=" + gVar.gstrOwnerID;
                strMaxNumber = MysqlClass.GetOneFieldValue(strSQL);
                if (strMaxNumber == null || strMaxNumber.Length <= 0)
                {
                    strMaxNumber = "1";
                    blnIsEdit = false;
                }

                // A non-numeric stored counter makes int.Parse throw; the catch shows the message
                // and the method returns null.
                int intMaxNumber = int.Parse(strMaxNumber);
                if (intMaxNumber <= 0)
                {
                    intMaxNumber = 1;
                }
                // Each pass issues one existence query. The loop ends only at the first candidate
                // that no employee of this owner uses.
                while (true)
                {
                    if (intMaxNumber <= 999)
                    {
                        strCandidateCode = intMaxNumber.ToString("000");
                    }
                    else
                    {
                        strCandidateCode = intMaxNumber.ToString();
                    }
                    // Codes are compared as stored text, so "007" and "7" count as different
                    // codes.
                    strSQL = "select code from employee where code= " + gFun.SngQuote(strCandidateCode) + " and owner_id=" + gVar.gstrOwnerID;
                    strSQL += " limit 0,1 ";
                    if (!MysqlClass.ExistedData(strSQL))
                    {
                        break;
                    }
                    else
                    {
                        intMaxNumber++;
                    }
                }


                // The counter is written only when the final number differs from the stored text.
                // The stored value is the number of the code being returned, so the next call
                // probes that number again before moving on. For example, with no counter row and
                // "001" free, nothing is written. The next call then finds "001" taken, returns
                // "002" and inserts counter 2.
                if (string.Compare(strMaxNumber, intMaxNumber.ToString()) != 0)
                {
                    if (blnIsEdit)
                    {
                        strSQL = "update max_employee_code set max_number=" + intMaxNumber.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        strSQL = "insert into  max_employee_code(owner_id,max_number) values(" + gVar.gstrOwnerID + "," + intMaxNumber.ToString() + ")";
                    }
                    MysqlClass.ExecuteSQL(strSQL);//记录
                }

                strCode = strCandidateCode;
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }

            return strCode;
        }

        /// <summary>
        /// Returns the next unused goods code, or null on any exception. The style of the most
        /// recently added goods code (highest goods_id) chooses the starting point. A code with a
        /// letter prefix and trailing digits continues that prefix and number. A pure integer code
        /// continues from itself. Anything else uses the stored counter. In every case the result
        /// is zero-padded to four digits up to 9999 and probed until free.
        /// </summary>
        public static string GetNewGoodsCode()
        {
            string strSQL;
            string strMaxNumber;
            string strNewCode = null;
            string strTemp = null;
            string strTrailingDigits;
            string strMaxBeforeAlpha = "";
            string strChar;
            bool blnIsEdit = true;
            bool blnIsLetterGoodsCode = false;
            bool blnIsPureIntGoodsCode = false;
            try
            {
                strSQL = "select max(max_number)" + " from max_goods_code  where owner_id=" + gVar.gstrOwnerID;
                strMaxNumber = MysqlClass.GetOneFieldValue(strSQL);
                if (strMaxNumber == null || strMaxNumber.Length <= 0)
                {
                    strMaxNumber = "1";
                    blnIsEdit = false;
                }

                // Int64 allows long numeric codes without overflow.
                Int64 intMaxNumber = Int64.Parse(strMaxNumber);
                // intOldMaxNumber keeps the stored counter. It is a floor for the prefix and
                // pure-integer branches and decides whether the counter is written back.
                Int64 intOldMaxNumber = intMaxNumber;

                // The latest goods row by goods_id gives the code style to follow; it is null or
                // empty when the owner has no goods.
                strSQL = "select goods_code from goods where owner_id=" + gVar.gstrOwnerID + " order by goods_id desc limit 0,1";
                strTemp = MysqlClass.GetOneFieldValue(strSQL);
                // When piece 0 of strTemp split on '-' (as gFun.SeparateStr returns it) is an
                // integer, both flags stay false and the stored counter alone is used.
                if (gFun.IsInt(gFun.SeparateStr(strTemp, 0, '-')))
                {
                    blnIsLetterGoodsCode = false;
                    blnIsPureIntGoodsCode = false;
                }
                else
                {
                    // A null or empty latest code also leaves both flags false.
                    if (strTemp != null && strTemp.Length > 0)
                    {
                        if (!gFun.IsInt(strTemp))
                        {
                            blnIsLetterGoodsCode = true;
                        }
                        else
                        {
                            blnIsPureIntGoodsCode = true;
                        }
                    }
                }

                if (blnIsLetterGoodsCode)
                {
                    strTrailingDigits = "";
                    // If the last character is not a digit, no prefix is kept and numbering
                    // continues from counter + 1. Otherwise the scan runs from the end and
                    // collects digits up to the first non-digit. The prefix is everything up to
                    // and including that character. For example, "GX0012" gives trailing "0012"
                    // and prefix "GX", so the first candidate is "GX0013".
                    if (!gFun.IsInt(strTemp.Substring(strTemp.Length - 1, 1)))
                    {
                        strMaxBeforeAlpha = "";
                    }
                    else
                    {
                        int intCharIndex = strTemp.Length - 1;
                        while (intCharIndex >= 0)
                        {
                            strChar = strTemp.Substring(intCharIndex, 1);
                            if (gFun.IsInt(strChar))
                            {
                                strTrailingDigits = strChar + strTrailingDigits;
                            }
                            else
                            {
                                strMaxBeforeAlpha = strTemp.Substring(0, intCharIndex + 1);
                                break;
                            }
                            intCharIndex--;
                        }
                    }
                    if (strTrailingDigits.Length > 0)
                    {
                        // The trailing digits are parsed as a number, so leading zeros drop away
                        // ("0012" becomes 12) before one is added.
                        intMaxNumber = Int64.Parse(strTrailingDigits) + 1;
                    }
                    else
                    {
                        intMaxNumber = Int64.Parse(strMaxNumber) + 1;
                    }
                    // Numbering never goes below the stored counter. For example, last code
                    // "GX0005" with counter 20 gives 6, which is raised to 20, so "GX0020" is
                    // probed first.
                    if (intMaxNumber < intOldMaxNumber)
                    {
                        intMaxNumber = intOldMaxNumber;
                    }

                }
                else if (blnIsPureIntGoodsCode)
                {
                    // A purely numeric latest code is continued directly. For example, "0041"
                    // gives 42, again floored at the stored counter.
                    strMaxNumber = strTemp;
                    intMaxNumber = Int64.Parse(strMaxNumber) + 1;
                    if (intMaxNumber < intOldMaxNumber)
                    {
                        intMaxNumber = intOldMaxNumber;
                    }
                }
                else
                {
                    // The fallback starts from the stored counter itself, with 0 or negative
                    // values raised to 1.
                    intMaxNumber = Int64.Parse(strMaxNumber);
                    if (intMaxNumber <= 0)
                    {
                        intMaxNumber = 1;
                    }
                }

                while (true)
                {
                    // The number is padded to four digits up to 9999, and any prefix found above
                    // is put in front. For example, 13 with prefix "GX" becomes "GX0013".
                    if (intMaxNumber <= 9999)
                    {
                        strTemp = intMaxNumber.ToString("0000");
                    }
                    else
                    {
                        strTemp = intMaxNumber.ToString();
                    }
                    if (strMaxBeforeAlpha.Length > 0)
                    {
                        strTemp = strMaxBeforeAlpha + strTemp;
                    }
                    // A candidate counts as taken if it equals an existing code or the part before
                    // the first '-' of one; MySQL's SUBSTRING_INDEX with count 1 returns that
                    // part. For example, an existing "0015-A" blocks "0015".
                    strSQL = "select goods_code from goods where (goods_code= " + gFun.SngQuote(strTemp) + " or SUBSTRING_INDEX(goods_code," + gFun.SngQuote("-") + ",1)=" + gFun.SngQuote(strTemp) + ") and owner_id=" + gVar.gstrOwnerID + " limit 0,1 ";
                    if (!MysqlClass.ExistedData(strSQL))
                    {
                        break;
                    }
                    else
                    {
                        intMaxNumber++;
                    }
                }


                // Only the numeric part is stored as the counter, never the prefix. It is written
                // only when it moved away from the stored value.
                if (intMaxNumber != intOldMaxNumber)
                {
                    if (blnIsEdit)
                    {
                        strSQL = "update  max_goods_code set max_number=" + intMaxNumber.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        strSQL = "insert into  max_goods_code(owner_id,max_number) values(" + gVar.gstrOwnerID + "," + intMaxNumber.ToString() + ")";
                    }
                    MysqlClass.ExecuteSQL(strSQL);//记录
                }

                // The returned code includes any prefix.
                strNewCode = strTemp;
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }

            return strNewCode;
        }

        /// <summary>
        /// Builds a string of zeros as long as the decimal text of intTotal. For example, 5 gives
        /// "0", 12 gives "00" and 150 gives "000". Such a string works as a custom numeric format:
        /// 7.ToString("00") gives "07". A negative total counts its minus sign, so -12 gives "000".
        /// </summary>
        public static string GetFormatStrOfSubGoodsCode(int intTotal)
        {
            string strResult = "";
            try
            {
                for (int intIndex = 0; intIndex < intTotal.ToString().Length; intIndex++)
                {
                    strResult += "0";
                }
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }

            return strResult;
        }

        /// <summary>
        /// Returns the next unused customer or supplier code, or null on any exception. It follows
        /// the same steps as GetNewGoodsCode, with three differences. The counter comes from a
        /// type-specific column of max_cs_code, padding is three digits, and there is no separate
        /// pure-integer branch. A numeric latest code therefore falls back to the stored counter.
        /// </summary>
        public static string GetNewCSCode(bool blnIsCustomer)
        {
            string strSQL;
            string strMaxNumber;
            string strNewCode = null;
            string strTemp = null;
            string strTrailingDigits;
            string strMaxBeforeAlpha = "";
            string strChar;
            bool blnIsEdit = true;
            bool blnIsLetterCSCode = false;

            
            try
            {
                string strCSType;

                if (blnIsCustomer)
                {
                    // Customers and suppliers share one counter row per owner but keep separate
                    // maximum columns.
                    strSQL = "select max(customer_max_number) ";
                }
                else
                {
                    strSQL = "select max(supplier_max_number) ";
                }

                strSQL = strSQL + "  as max_number from max_cs_code  where owner_id=" + gVar.gstrOwnerID ;
                strMaxNumber = MysqlClass.GetOneFieldValue(strSQL);
                if (strMaxNumber == null || strMaxNumber.Length <= 0)
                {
                    strMaxNumber = "1";
                    blnIsEdit = false;
                }

                Int64 intMaxNumber = Int64.Parse(strMaxNumber);


                if (blnIsCustomer)
                {
                    strCSType = gConst.TYPE_CUSTOMER.ToString();
                }
                else
                {
                    strCSType = gConst.TYPE_SUPPLIER.ToString();
                }


                // Style is taken from the newest non-reserved row of this type by row_id. Reserved
                // rows are ignored here but still count in the existence probe below.
                strSQL = "select cs_code from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and type = " + strCSType + " and is_reserved=0"
                + "  order by row_id desc limit 0,1";

                strTemp = MysqlClass.GetOneFieldValue(strSQL);
                blnIsLetterCSCode = false;
                // A null, empty or integer latest code leaves the letter flag false, so the stored
                // counter is used.
                if (strTemp != null && strTemp.Length > 0)
                {
                    if (!gFun.IsInt(strTemp))
                    {
                        blnIsLetterCSCode = true;
                    }
                    else
                    {
                        blnIsLetterCSCode = false;
                    }
                }


                if (blnIsLetterCSCode)
                {
                    strTrailingDigits = "";
                    // Same suffix scan as for goods. For example, "C-009" collects "009", stops at
                    // '-', and keeps prefix "C-", so the first candidate is "C-010".
                    if (!gFun.IsInt(strTemp.Substring(strTemp.Length - 1, 1)))
                    {
                        strMaxBeforeAlpha = "";
                    }
                    else
                    {
                        int intCharIndex = strTemp.Length - 1;
                        while (intCharIndex >= 0)
                        {
                            strChar = strTemp.Substring(intCharIndex, 1);
                            if (gFun.IsInt(strChar))
                            {
                                strTrailingDigits = strChar + strTrailingDigits;
                            }
                            else
                            {
                                strMaxBeforeAlpha = strTemp.Substring(0, intCharIndex + 1);
                                break;
                            }
                            intCharIndex--;
                        }
                    }
                    if (strTrailingDigits.Length > 0)
                    {
                        intMaxNumber = Int64.Parse(strTrailingDigits) + 1;
                    }
                    else
                    {
                        intMaxNumber = Int64.Parse(strMaxNumber) + 1;
                    }
                    // Re-parsing strMaxNumber gives the original counter, which acts as the floor.
                    // With no counter row that floor is 1.
                    if (intMaxNumber < Int64.Parse(strMaxNumber))
                    {
                        intMaxNumber = Int64.Parse(strMaxNumber);
                    }

                }
                else
                {
                    // A counter of 0 or less is raised to 1.
                    intMaxNumber = Int64.Parse(strMaxNumber);
                    if (intMaxNumber <= 0)
                    {
                        intMaxNumber = 1;
                    }
                }

                while (true)
                {
                    // The number is padded to three digits up to 999; for example, 10 becomes
                    // "010" before any prefix is added.
                    if (intMaxNumber <= 999)
                    {
                        strTemp = intMaxNumber.ToString("000");
                    }
                    else
                    {
                        strTemp = intMaxNumber.ToString();
                    }
                    if (strMaxBeforeAlpha.Length > 0)
                    {
                        strTemp = strMaxBeforeAlpha + strTemp;
                    }
                    // The probe is limited to the same owner and type, so a customer and a
                    // supplier can hold the same code.
                    strSQL = "select cs_code from customer_supplier where cs_code= " + gFun.SngQuote(strTemp)
                        + " and owner_id=" + gVar.gstrOwnerID + " and type=" + strCSType + " limit 0,1 ";

                    if (!MysqlClass.ExistedData(strSQL))
                    {
                        break;
                    }
                    else
                    {
                        intMaxNumber++;
                    }
                }


                // Only this type's column is written. When no row existed, the insert creates one
                // with just this type's maximum set; for example, a first customer run inserts
                // (owner_id, customer_max_number).
                if (intMaxNumber != Int64.Parse(strMaxNumber))
                {
                    //记录给客户和供应商单独设置的最大编号
                    if (blnIsEdit)
                    {
                        strSQL = "update  max_cs_code set ";
                        if (blnIsCustomer)
                        {
                            strSQL += " customer_max_number ";
                        }
                        else
                        {
                            strSQL += " supplier_max_number ";
                        }
                        strSQL = strSQL + "=" + intMaxNumber.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        strSQL = "insert into  max_cs_code(owner_id,";
                        if (blnIsCustomer)
                        {
                            strSQL += " customer_max_number ";
                        }
                        else
                        {
                            strSQL += " supplier_max_number ";
                        }
                        strSQL = strSQL + ") values(" + gVar.gstrOwnerID + "," + intMaxNumber.ToString() + ")";
                    }
                    MysqlClass.ExecuteSQL(strSQL);//记录
                }

                strNewCode = strTemp;
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }

            return strNewCode;
        }

        /// <summary>
        /// Returns true if another customer or supplier of the given type already uses strCode. In
        /// edit mode the row being edited is excluded by row_id, so resaving a record with its own
        /// unchanged code does not count as a duplicate. Any exception shows a message and returns
        /// false.
        /// </summary>
        public static bool ExistCSCode(bool blnIsCustomer, string strCode, bool blnIsEdit = false, string strRowID = null)
        {
            string strSQL;

            bool blnExisted = false;

            try
            {


                strSQL = " select cs_code from customer_supplier where cs_code=" + gFun.SngQuote(strCode) + " and owner_id=" + gVar.gstrOwnerID;
                if (blnIsCustomer)
                {
                    strSQL += " and type=" + gConst.TYPE_CUSTOMER.ToString();
                }
                else
                {
                    strSQL += " and type=" + gConst.TYPE_SUPPLIER.ToString();
                }
                if (blnIsEdit)
                {
                    strSQL += " and row_id !=" + gFun.SngQuote(strRowID);
                }

                blnExisted = MysqlClass.ExistedData(strSQL);


            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }


            return blnExisted;
        }

        /// <summary>
        /// Returns the distinct code/name pairs for one type, or null on error, so that
        /// ExistCSCodeOrName can check many entries in memory without a query for each.
        /// </summary>
        public static DataTable GetDataTableOfAllCS(int intCSType)
        {
            DataTable dtbl = null;
            try
            {
                dtbl = MysqlClass.GetDataTable("select distinct cs_code,cs_name from customer_supplier  where owner_id=" + gVar.gstrOwnerID + " and type=" + intCSType);
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
            return dtbl;
        }

        /// <summary>
        /// Returns true on the first row whose cs_code equals strCSCode or whose cs_name equals
        /// strCSName. Comparison is exact and case-sensitive. A null table or null arguments throw
        /// inside the try, so the method shows the message and returns false.
        /// </summary>
        public static bool ExistCSCodeOrName(DataTable dtblCS, string strCSCode, string strCSName)
        {
            bool blnResult = false;
            try
            {

                for (int intRow = 0; intRow < dtblCS.Rows.Count; intRow++)
                {
                    if (strCSCode.Equals(dtblCS.Rows[intRow]["cs_code"].ToString()))
                    {
                        blnResult = true;
                        break;
                    }
                    if (strCSName.Equals(dtblCS.Rows[intRow]["cs_name"].ToString()))
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
            return blnResult;
        }

        public static void OpenAgreement()
        {
            string strURL = null;
            try
            {
                // The agreement page is chosen by whether the international software is installed;
                // Process.Start then opens it.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strURL = "http://www.jalletia.example/agreement/license_en.html";
                }
                else
                {
                    strURL = "http://www.jalletia.example/agreement/license.html";
                }
                System.Diagnostics.Process.Start(strURL);
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }

        public static void BuyNow()
        {
            string strURL = null;
            try
            {
                // During an online trial the purchase page follows the installed edition flag.
                // Otherwise it follows the license's edition, where either international edition
                // gets the international page. With no license loaded, the international page is
                // used.
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        strURL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";
                    }
                    else
                    {
                        strURL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";
                    }
                }
                else
                {
                    if (gVar.gLicense != null)
                    {
                        if (gVar.gLicense.EditionType == gConst.EDITION_INTERNATIONAL_PRO || gVar.gLicense.EditionType == gConst.EDITION_INTERNATIONAL_ULTIMATE)
                        {
                            strURL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";
                        }
                        else
                        {
                            strURL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";
                        }
                    }
                    else
                    {
                        strURL = "http://www.jalletia.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";
                    }
                }
                System.Diagnostics.Process.Start(strURL);
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }

        /// <summary>
        /// Configures AutoUpdater and starts a check against a feed chosen by debug setting and
        /// language. gblnAlreadyShowUpgradePage is reset so the handler can show the update form
        /// once for this check. Mandatory is changed only when blnNeedSetMandatory is true;
        /// otherwise its earlier value stays.
        /// </summary>
        public static void AutoUpdate(bool blnNeedSetMandatory, bool blnIsMandatory, bool blnShowSkipButton, bool blnShowRemindLaterButton, int intLanguageID)
        {
            string url = null;

            try
            {
                gVar.gblnAlreadyShowUpgradePage = false;
                if (blnNeedSetMandatory)
                {
                    AutoUpdaterDotNET.AutoUpdater.Mandatory = blnIsMandatory;
                }
                AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = blnShowSkipButton;
                AutoUpdaterDotNET.AutoUpdater.ShowRemindLaterButton = blnShowRemindLaterButton;
                // Each call adds the handler again with +=. The once-only flags in the handler
                // keep repeated invocations from showing the form or message twice.
                AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

                // -1 means the is_debug key is missing. It is then written as NO so the key exists
                // next time, and this run still takes the non-debug feed because -1 is not YES.
                int intIsDebug = gVar.giniLocal.ReadInt("settings", "is_debug", -1);
                if (intIsDebug == -1)
                {
                    gVar.giniLocal.WriteInt("settings", "is_debug", gConst.NO);

                }
                if (intIsDebug == gConst.YES)
                {
                    url = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_debug.xml";
                }
                else
                {
                    //语言
                    switch (intLanguageID)
                    {
                        // Simplified Chinese has its own feed, Taiwan and Hong Kong/Macau share
                        // the traditional feed, and every other language gets the English feed.
                        case gConst.LANGUAGE_SIMPLIFIED_CHINESE:
                            url = "http://www.jalletia.example/download/upgrade/seltalor/upgrade.xml";
                            break;
                        case gConst.LANGUAGE_TAIWAN:
                        case gConst.LANGUAGE_HK_MACAU:
                            url = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_traditional.xml";
                            break;
                        default:
                            url = "http://www.jalletia.example/download/upgrade/seltalor/upgrade_english.xml";
                            break;
                    }
                }
                // Any failure while configuring or starting the check is swallowed without a
                // message, unlike the other methods here.
                AutoUpdaterDotNET.AutoUpdater.Start(url);
            }
            catch { }
        }

        /// <summary>
        /// Callback for the update check. An available update shows the update form once per
        /// AutoUpdate call. No update shows the up-to-date message only when the check came from
        /// the About page. gblnAlreadyShowMsgForNoNeedUpgrade is shared by the up-to-date message
        /// and the error messages and is not reset here, so once either has been shown, neither
        /// appears again in this handler.
        /// </summary>
        public static void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            try
            {
                if (args.Error == null)
                {
                    if (args.IsUpdateAvailable)
                    {
                        if (!gVar.gblnAlreadyShowUpgradePage)
                        {
                            gVar.gblnAlreadyShowUpgradePage = true;
                            AutoUpdaterDotNET.AutoUpdater.ShowUpdateForm(args);
                        }
                    }
                    else
                    {
                        if (gVar.gblnIsFromAboutPage && !gVar.gblnAlreadyShowMsgForNoNeedUpgrade)
                        {
                            gVar.gblnAlreadyShowMsgForNoNeedUpgrade = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30205"));
                        }
                    }
                }
                else
                {
                    if (!gVar.gblnAlreadyShowMsgForNoNeedUpgrade)
                    {
                        gVar.gblnAlreadyShowMsgForNoNeedUpgrade = true;

                        // With offline authorisation the flag is still set before returning, so
                        // this and later check errors stay silent.
                        if (gVar.gLicense != null && gVar.gLicense.OfflineAuth == gConst.YES)
                        {
                            return;
                        }

                        // Network errors get a localized message; any other error shows its own
                        // text.
                        if (args.Error is WebException)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30206"));
                        }
                        else
                        {
                            MessageBox.Show(args.Error.Message);
                        }
                    }
                }
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }

        /// <summary>
        /// Reloads a customer ComboBox and keeps its selection. The current SelectedValue is saved,
        /// active customers are queried with optional reserved, personalised-price and name
        /// filters, cboLoadFromDB fills the box, and the saved value is assigned back.
        /// </summary>
        public static void cboLoadCustomer(ComboBox cbo, bool blnShowReservedCustomer, bool blnOnlyForExclusivePrice = false, bool blnAddEmptyItem = true,string strKeyword=null)
        {
            string strSQL;
            string strValue = null;
            try
            {

                if (cbo.SelectedValue != null)
                {
                    strValue = cbo.SelectedValue.ToString();
                }


                // Columns are aliased to customer_id and customer_name for the ComboBox binding
                // set up by cboLoadFromDB.
                strSQL = "select row_id as customer_id,cs_name as customer_name "
                + " from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and type=" + gConst.TYPE_CUSTOMER.ToString() +
                " and status_id=" + gConst.CS_STATUS_ACTIVE + " ";
                if (!blnShowReservedCustomer)
                {
                    strSQL += " and is_reserved=0 ";
                }

                if (blnOnlyForExclusivePrice)
                {
                    strSQL += " and price_level_id=" + gConst.PRICE_LEVEL_PERSONALISED;
                }

                if (strKeyword!=null&&strKeyword.Length > 0)
                {
                    // gFun.SqlLike supplies the name comparison; the filter is added only for a
                    // non-empty keyword.
                    strSQL+=" and cs_name " + gFun.SqlLike(strKeyword);
                }
                // is_reserved desc puts reserved customers (1) ahead of the rest, then names in
                // ascending order.
                strSQL += " order by is_reserved desc,cs_name asc ";

                cboLoadFromDB(cbo, strSQL, blnAddEmptyItem, false, 0);

                if (strValue != null)
                {
                    cbo.SelectedValue = strValue;
                }
            }
            catch (Exception exp) { MessageBox.Show(exp.Message); }
        }

        /// <summary>
        /// Fills col and cbo with the customers or suppliers: same as SysFunction.LoadCSToCollection.
        /// </summary>
        public static void LoadCSToCollection(ObservableCollection<CustomerClass> col, ComboBox cbo, bool blnIsCustomer, bool blnShowReserved = false, bool blnOnlyForExclusivePrice = false, bool blnAddEmptyItem = true)
        {
            // Forwards unchanged to SysFunction.LoadCSToCollection.
            SysFunction.LoadCSToCollection(col, cbo, blnIsCustomer, blnShowReserved, blnOnlyForExclusivePrice, blnAddEmptyItem);
        }

        /// <summary>
        /// Fills gVar.gcolCustomers or gVar.gcolSuppliers from the database and returns true on
        /// success. Without blnReloadData, a non-empty collection is kept and true is returned with
        /// no query; an empty one is always loaded. On any failure the target collection is
        /// cleared, so callers never see a partial list, and false is returned.
        /// </summary>
        public static bool LoadCSToCollectionFromDB(bool blnIsCustomer, bool blnReloadData)
        {
            string strSQL;
            MySqlDataReader dataReader = null;
            bool blnResult = false;

            bool blnEnableMCurrency = false;

            try
            {
                if (blnIsCustomer)
                {
                    if (!blnReloadData && gVar.gcolCustomers.Count > 0)
                    {
                        return true;
                    }

                    //clear first
                    gVar.gcolCustomers.Clear();
                }
                else
                {
                    if (!blnReloadData && gVar.gcolSuppliers.Count > 0)
                    {
                        return true;
                    }

                    //clear first
                    gVar.gcolSuppliers.Clear();
                }


                // discount_rate_percentage is divided by 100 in SQL, so 15 becomes 0.15 before
                // rounding to two places below.
                strSQL = "select customer_supplier.row_id,cs_name,cs_code,price_level_id,price_level_for_not_set,discount_rate_percentage/100 as discount_rate,payment_terms_id,delivery_way_id,is_reserved,customer_supplier.currency_id";
                if (blnIsCustomer)
                {
                    blnEnableMCurrency = gVar.SysPara.EnableMCurrencySales;
                    // Customers' phone numbers come from the contact table and suppliers' from the
                    // address table, joined with '|'. With no rows the column is DBNull, whose
                    // ToString() is an empty string, so contact_combanation is never null.
                    strSQL += ",(SELECT GROUP_CONCAT(customer_supplier_contact.tel SEPARATOR '|')  from customer_supplier_contact where  customer_supplier.row_id = customer_supplier_contact.customer_supplier_id  GROUP BY customer_supplier_contact.customer_supplier_id) as contact_combination ";
                }
                else
                {
                    blnEnableMCurrency = gVar.SysPara.EnableMCurrencyPurchase;
                    strSQL += ",(SELECT GROUP_CONCAT(customer_supplier_addr.tel SEPARATOR '|')  from customer_supplier_addr where  customer_supplier.row_id = customer_supplier_addr.customer_supplier_id  GROUP BY customer_supplier_addr.customer_supplier_id) as contact_combination ";
                }

                // Currency columns and the join are added only when multi-currency is enabled for
                // this side (sales for customers, purchase for suppliers).
                if (blnEnableMCurrency)
                {
                    strSQL += ",currency.currency_code,currency.currency_symbol,currency.format_id,currency.is_primary,currency.ex_rate";
                }
                strSQL += " from customer_supplier ";
                if (blnEnableMCurrency)
                {
                    strSQL += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }
                strSQL += " where customer_supplier.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.status_id=" + gConst.CS_STATUS_ACTIVE + " ";
                if (blnIsCustomer)
                {
                    strSQL += " and type=" + gConst.TYPE_CUSTOMER.ToString();
                    // Reserved customers are excluded here; suppliers are loaded whether reserved
                    // or not.
                    strSQL += " and is_reserved=0 ";
                }
                else
                {
                    strSQL += " and type=" + gConst.TYPE_SUPPLIER.ToString();
                }
                strSQL += " order by is_reserved desc,cs_name asc ";


                // The reader runs on the shared MysqlClass.Connection. The finally block closes it
                // so the connection can run another command afterwards.
                MySqlCommand mCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                mCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dataReader = mCommand.ExecuteReader();
                while (dataReader.Read())
                {
                    CSClass record = new CSClass();
                    record.id = dataReader["row_id"].ToString();
                    record.is_reserved = gConst.NO;
                    // An empty or non-numeric id column makes int.Parse throw, which aborts the
                    // whole load and clears the collection.
                    record.payment_terms_id = int.Parse(dataReader["payment_terms_id"].ToString());
                    record.delivery_way_id = int.Parse(dataReader["delivery_way_id"].ToString());
                    record.code = dataReader["cs_code"].ToString();
                    record.name = dataReader["cs_name"].ToString();
                    record.contact_combanation = dataReader["contact_combination"].ToString();
                    // code_and_name is the name followed by the code in brackets, for example
                    // "Acme (C001)". The code is never null here, so an empty code gives "Acme
                    // ()".
                    record.code_and_name = record.name;
                    if (record.code != null)
                    {
                        record.code_and_name += " (" + record.code + ")";
                    }

                    record.CurrencyID = int.Parse(dataReader["currency_id"].ToString());
                    // A currency_id of -1, or multi-currency switched off, makes the record take
                    // the primary currency with rate 1.
                    if (blnEnableMCurrency && record.CurrencyID != -1)
                    {
                        record.CurrencyCode = dataReader["currency_code"].ToString();
                        record.CurrencySymbol = dataReader["currency_symbol"].ToString();
                        record.IsPrimary = int.Parse(dataReader["is_primary"].ToString());
                        record.FormatID = int.Parse(dataReader["format_id"].ToString());

                        decimal decExRate;
                        // A primary currency always gets rate 1 whatever ex_rate holds. Other
                        // rates are parsed and rounded to ExchangeRateDP places.
                        if (record.IsPrimary == gConst.YES)
                        {
                            decExRate = decimal.One;
                        }
                        else
                        {
                            decExRate = decimal.Parse(dataReader["ex_rate"].ToString());
                        }
                        record.ExRate = gFun.MyRound(decExRate, gVar.SysPara.ExchangeRateDP);
                    }
                    else
                    {
                        record.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                        record.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        record.IsPrimary = gConst.YES;
                        record.FormatID = gVar.PrimaryCurrency.FormatID;
                        record.ExRate = decimal.One;
                    }


                    if (blnIsCustomer)
                    {
                        // Price level and discount fields are read only for customers; supplier
                        // records leave them unset.
                        record.price_level_id = int.Parse(dataReader["price_level_id"].ToString());
                        record.price_level_for_not_set = int.Parse(dataReader["price_level_for_not_set"].ToString());
                        record.discount_rate = gFun.MyRound(decimal.Parse(dataReader["discount_rate"].ToString()), 2);
                        gVar.gcolCustomers.Add(record);
                    }
                    else
                    {
                        gVar.gcolSuppliers.Add(record);
                    }
                }

                //已经加载
                if (blnIsCustomer)
                {
                    // Only the flag for the loaded type is cleared, telling combo boxes the cached
                    // list is current.
                    gVar.NeedReloadCustomerComboBox = false;
                }
                else
                {
                    gVar.NeedReloadSupplier = false;
                }
                blnResult = true;

            }
            catch (Exception exp)
            {
                if (blnIsCustomer)
                {
                    // Clearing on failure leaves an empty collection, so the next call without
                    // blnReloadData queries again instead of returning early.
                    gVar.gcolCustomers.Clear();
                }
                else
                {
                    gVar.gcolSuppliers.Clear();
                }

                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    // The reader is closed whether loading succeeded, failed or returned early.
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }
            }
            return blnResult;
        }

    }
}
