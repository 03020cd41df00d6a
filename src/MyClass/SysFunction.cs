/*
 * Shared static helpers for the WPF forms. They read from MySQL through MysqlClass, or through
 * readers opened on MysqlClass.Connection, and put the results into gVar globals or a control's
 * ItemsSource. They also hand out new customer/supplier codes and voucher numbers, filter customer
 * combo boxes while the user types, drive AutoUpdater, and run small UI tasks. The order of calls
 * matters: LoadSysParameters fills gVar.SysPara with the decimal places, UDF flags and
 * voucher-time setting that GetLatestPurchasePrice, SummaryAmount, UpdateUDFTitle and
 * GetNewVoucherNo read. LoadWarehouseFromDB must run before GetWarehouseID, and InitSmallTooltip
 * before the tooltip helpers. Each method catches its own exceptions and shows them in a
 * MessageBox, so callers get a default or partial result instead of an exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using AutoUpdaterDotNET;
using System.Net;


namespace seltalor.MyClass
{
    /// <summary>
    /// Holds no state of its own; every value it keeps between calls lives in gVar.
    /// </summary>
    class SysFunction
    {

        #region 加载ID和Text
        /// <summary>
        /// 加载币种的ID和Text
        /// </summary>
        public static void LoadIDText()
        {
            // Clears each of the four global lookup lists before refilling it, so a repeated call
            // does not duplicate entries. Every list starts with a blank entry so a bound combo
            // box can show "nothing selected".
            try
            {

                //价格类型
                gVar.lstPriceType.Clear();//先清空价格类型
                // The blank price-type entry has an empty text, while the status lists below use a
                // null text for their blank entry.
                gVar.lstPriceType.Add(new IDTextClass { id = null, text = "" });
                // Each id is the string form of a constant, and each label comes from the language
                // resource, so the lists follow the current UI language.
                gVar.lstPriceType.Add(new IDTextClass { id = gConst.PRICE_LEVEL_RETAIL.ToString(), text = gFun.ReadTextFromLanguage("10017") });
                gVar.lstPriceType.Add(new IDTextClass { id = gConst.PRICE_LEVEL_WHOLESALE.ToString(), text = gFun.ReadTextFromLanguage("10018") });
                gVar.lstPriceType.Add(new IDTextClass { id = gConst.PRICE_LEVEL_PERSONALISED.ToString(), text = gFun.ReadTextFromLanguage("20418") });

                //销售订单的状态
                gVar.lstSalesOrderStatus.Clear();//先清空状态
                // Sales-order states use the shared STATUS_* constants; the purchase-order list
                // below reuses the same ids with its own labels.
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = null, text = null });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_STARTED_YET.ToString(), text = gFun.ReadTextFromLanguage("10552") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_PARTLY_DONE.ToString(), text = gFun.ReadTextFromLanguage("10553") });//已出库部分货品
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_DONE.ToString(), text = gFun.ReadTextFromLanguage("10554") });
                gVar.lstSalesOrderStatus.Add(new IDTextClass { id = gConst.STATUS_DONE.ToString(), text = gFun.ReadTextFromLanguage("10555") });

                //报价单的状态
                gVar.lstQtnStatus.Clear();//先清空状态
                gVar.lstQtnStatus.Add(new IDTextClass { id = null, text = null });
                gVar.lstQtnStatus.Add(new IDTextClass { id = gConst.QTN_STATUS_QUOTED.ToString(), text = gFun.ReadTextFromLanguage("10568") });
                gVar.lstQtnStatus.Add(new IDTextClass { id = gConst.QTN_STATUS_PLACE_ORDER.ToString(), text = gFun.ReadTextFromLanguage("10569") });
                gVar.lstQtnStatus.Add(new IDTextClass { id = gConst.QTN_STATUS_CANCEL.ToString(), text = gFun.ReadTextFromLanguage("10570") });

                //采购单的状态
                gVar.lstPOStatus.Clear();//先清空状态
                gVar.lstPOStatus.Add(new IDTextClass { id = null, text = null });
                // Same id values as the sales-order list, so a status id means the same stage for
                // both kinds of order.
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_STARTED_YET.ToString(), text = gFun.ReadTextFromLanguage("10573") });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_PARTLY_DONE.ToString(), text = gFun.ReadTextFromLanguage("10574") });
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_NOT_DONE.ToString(), text = gFun.ReadTextFromLanguage("10575") });//已入库部分货品
                gVar.lstPOStatus.Add(new IDTextClass { id = gConst.STATUS_DONE.ToString(), text = gFun.ReadTextFromLanguage("10576") });

            }
            catch (Exception ex)
            {
                // An exception stops filling at that point, so the lists after the failing call
                // stay empty or partly filled.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region 客户和供应商搜索匹配
        /// <summary>
        /// Key handler for an editable ComboBox listing CustomerClass items. sender must be a
        /// ComboBox. colCS is the full master list, for example the one LoadCSToCollection filled.
        /// It is never changed here: filtered results go into a new collection.
        /// </summary>
        public static void SearchCustomerSupplierOnComboBox(object sender, KeyEventArgs e, ObservableCollection<CustomerClass> colCS)
        {
            string strFilter;
            bool blnToDefault = false;
            try
            {
                ComboBox cbo = sender as ComboBox;
                // Trimmed and lower-cased so the match ignores case; typing " Ab" gives the filter
                // "ab".
                strFilter = cbo.Text.Trim().ToLower();//全不转成小写

                // Up/Down opens the drop-down. It refilters only when the control is not focused,
                // the text is empty and the combo has no items, which restores the full list.
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    if (!cbo.IsFocused)
                    {
                        if (strFilter == null || strFilter.Length <= 0)
                        {
                            if (cbo.Items.Count <= 0)
                            {
                                blnToDefault = true;
                            }
                        }
                    }
                    if (!cbo.IsDropDownOpen)
                    {
                        cbo.IsDropDownOpen = true;
                    }
                }
                else if ((e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.Return))
                {
                    // Navigation, modifier, lock, paging, Tab and Escape keys are ignored. Any
                    // other key, such as letters, digits, Backspace or Delete, triggers
                    // refiltering.
                    if ((e.Key != Key.LeftCtrl) && (e.Key != Key.RightCtrl) && (e.Key != Key.Escape) && (e.Key != Key.NumLock))
                    {
                        if ((e.Key != Key.Insert) && (e.Key != Key.Next) && (e.Key != Key.Prior) && (e.Key != Key.Tab) && (e.Key != Key.Capital))
                        {
                            if ((e.Key != Key.LeftShift) && (e.Key != Key.RightShift) && (e.Key != Key.LeftCtrl) && (e.Key != Key.RightCtrl) && (e.Key != Key.LeftAlt) && (e.Key != Key.RightAlt))
                            {
                                // F1 through F24 are contiguous in the WPF Key enum, so this one
                                // range test excludes every function key.
                                if ((e.Key < Key.F1) || (e.Key > Key.F24))
                                {
                                    blnToDefault = true;
                                }
                            }
                        }
                    }
                }

                if (blnToDefault)
                {
                    // An empty filter restores the full master list. It rebinds only when the item
                    // count differs, so the list is not rebuilt on every keystroke.
                    if (strFilter == null || strFilter.Length <= 0)
                    {
                        if (cbo.Items.Count != colCS.Count)
                        {
                            // Setting ItemsSource to null first makes the combo rebuild its items
                            // even when the same collection instance is assigned again.
                            cbo.ItemsSource = null;
                            cbo.ItemsSource = colCS;
                        }
                    }
                    else
                    {
                        // A fresh collection each time, so colCS stays intact and can be restored
                        // when the text is cleared.
                        ObservableCollection<CustomerClass> colTemp = new ObservableCollection<CustomerClass>();
                        colTemp.Clear();
                        foreach (CustomerClass cls in colCS)
                        {
                            // Entries with a null name are skipped. This includes the blank first
                            // entry that LoadCSToCollection adds, so the blank row disappears
                            // while a filter is active.
                            if (cls != null)
                            {
                                if (cls.name != null)
                                {
                                    // Substring match on name, on the combined contact string, or
                                    // on code. Rows loaded by LoadCSToCollection always have a
                                    // non-null contact string because it comes from ToString.
                                    if (cls.name.ToLower().Contains(strFilter) || cls.addr_and_contact_combanation.ToLower().Contains(strFilter) || (cls.code != null && cls.code.ToLower().Contains(strFilter)))
                                    {
                                        colTemp.Add(cls);
                                    }
                                }
                            }
                        }
                        // Selection is cleared before the source is swapped, so no item from the
                        // previous list stays selected.
                        cbo.SelectedIndex = -1;
                        cbo.ItemsSource = null;
                        cbo.ItemsSource = colTemp;

                        if (!cbo.IsDropDownOpen)
                        {
                            cbo.IsDropDownOpen = true;
                        }

                        // If the combo's text reads empty after rebinding while the filter had one
                        // character, that character is written back into the template's text box.
                        // The caret then moves to its end so typing continues.
                        if (strFilter.Length == 1)
                        {
                            if (cbo.Text.Trim().Length <= 0)
                            {
                                // PART_EditableTextBox is the standard template part of an
                                // editable WPF ComboBox. FindName returns null if the template
                                // lacks it, hence the null check.
                                TextBox textBox = (TextBox)cbo.Template.FindName("PART_EditableTextBox", cbo);
                                if (textBox != null)
                                {
                                    textBox.Text = strFilter;
                                    //将光标变为文本后面 
                                    textBox.CaretIndex = textBox.Text.Length;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 获取新的业务往来单位编号
        /// <summary>
        /// 获取新的业务往来单位编号
        /// </summary>
        /// <param name="blnIsCustomer"></param>
        /// <returns></returns>
        public static string GetNewCSCode(bool blnIsCustomer)
        {
            string strSql;
            string strMaxValue;
            string strNewCode = null;
            string str_final_code = null;
            bool blnNeedInsertInfo = true;
            try
            {
                // Reads the stored high-water mark for this owner from max_cs_code. The column
                // depends on whether a customer or a supplier code is wanted.
                if (blnIsCustomer)
                {
                    strSql = "select max(customer_max_number) ";
                }
                else
                {
                    strSql = "select max(supplier_max_number) ";
                }
                strSql += "  as max_number from max_cs_code  where owner_id=" + gVar.gstrOwnerID;
                strMaxValue = MysqlClass.GetOneFieldValue(strSql);
                // With no stored mark the search starts at 1. blnNeedInsertInfo false means the
                // write-back later must be an INSERT, not an UPDATE.
                if (strMaxValue == null || strMaxValue.Length <= 0)
                {
                    strMaxValue = "1";
                    blnNeedInsertInfo = false;
                }
                // int.Parse throws on a non-numeric stored value, and the method then returns
                // null. Zero or negative marks are raised to 1.
                int intLoop = int.Parse(strMaxValue);
                if (intLoop <= 0)
                {
                    intLoop = 1;
                }
                // Probes upward from the mark until a code unused by this owner and kind is found.
                // Example: mark 7 with codes 007 and 008 taken returns "009".
                while (true)
                {
                    // Numbers up to 999 are zero-padded to three digits (5 gives "005"); from 1000
                    // on they are plain ("1000"). The existence check compares text, so it only
                    // matches codes stored in the same form.
                    if (intLoop <= 999)
                    {
                        str_final_code = intLoop.ToString("000");
                    }
                    else
                    {
                        str_final_code = intLoop.ToString();
                    }
                    strSql = "select cs_code from customer_supplier where cs_code= " + gFun.SngQuote(str_final_code) + " and owner_id=" + gVar.gstrOwnerID;
                    if (blnIsCustomer)
                    {
                        // The customer branch matches type 1 or 3; the supplier branch matches
                        // type 2 only.
                        strSql += " and (type=1 or type=3)";
                    }
                    else
                    {
                        strSql += " and (type=2)";
                    }
                    strSql += " limit 0,1 ";
                    if (!MysqlClass.ExistedData(strSql))
                    {
                        break;
                    }
                    intLoop++;
                }

                // Writes back only when the loop moved past the stored mark, for example from "7"
                // to 9. When the mark itself is free nothing is written, so repeated calls return
                // the same code until a record uses it.
                if (string.Compare(strMaxValue, intLoop.ToString()) != 0)
                {
                    if (blnNeedInsertInfo)
                    {
                        strSql = "update  max_cs_code set ";
                        if (blnIsCustomer)
                        {
                            strSql += " customer_max_number ";
                        }
                        else
                        {
                            strSql += " supplier_max_number ";
                        }
                        strSql += "=" + intLoop.ToString() + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        // First use for this owner creates the max_cs_code row with just the
                        // relevant column set.
                        strSql = "insert into  max_cs_code(owner_id,";
                        if (blnIsCustomer)
                        {
                            strSql += " customer_max_number ";
                        }
                        else
                        {
                            strSql += " supplier_max_number ";
                        }
                        strSql += ") values(" + gVar.gstrOwnerID + "," + intLoop.ToString() + ")";
                    }
                    MysqlClass.ExecuteSQL(strSql);
                }
                // The result is set only after the write-back returned; any exception leaves
                // strNewCode null.
                strNewCode = str_final_code;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewCode;
        }
        /// <summary>
        /// 判断是否存相同编号
        /// </summary>
        /// <param name="blnIsCustomer"></param>
        /// <param name="strCode"></param>
        /// <returns></returns>
        public static bool ExistCSCode(bool blnIsCustomer, string strCode, bool blnIsEdit = false, string strRowID = null)
        {
            string strSql;
            bool blnExisted = false;
            try
            {
                // Duplicate-code check for one owner. In edit mode the row being edited is
                // excluded by row_id, so saving a record with its unchanged code is not reported
                // as a clash.
                strSql = "select cs_code from customer_supplier where cs_code=" + gFun.SngQuote(strCode) + " and owner_id=" + gVar.gstrOwnerID;
                if (blnIsCustomer)
                {
                    // The customer branch here matches type 1 only, unlike the type 1 or 3 test in
                    // GetNewCSCode.
                    strSql += " and type=1";
                }
                else
                {
                    strSql += " and type=2";
                }
                if (blnIsEdit)
                {
                    strSql += " and row_id !=" + strRowID;
                }
                // Returns false both when no row matches and when the query throws.
                blnExisted = MysqlClass.ExistedData(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }
        #endregion
        #region 查看协议
        public static void OpenAgreement()
        {
            string strUrl = null;
            try
            {
                // Either Chinese UI language opens the Chinese agreement page; every other
                // language gets the English one.
                if (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE || gVar.gintCurLanguageID == Const.LANGUAGE_TRADITIONAL_CHINESE)
                {
                    strUrl = "http://www.vendor.example/agreement/license.html";
                }
                else
                {
                    strUrl = "http://www.vendor.example/agreement/license_en.html";
                }
                // A failure to open the page is reported in the message box and otherwise ignored.
                Process.Start(strUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 购买
        public static void BuyNow()
        {
            try
            {
                string strUrl;
                // gblnIsInstalledInternationalSW chooses which of the two purchase pages opens.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strUrl = "http://www.vendor.example/index.php?option=com_k2&view=item&layout=item&id=21&Itemid=629";
                }
                else
                {
                    strUrl = "http://www.vendor.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625";
                }
                Process.Start(strUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 自动更新
        /// <summary>
        /// 自动更新
        /// </summary>
        /// <param name="blnNeedSetMandatory"></param>
        /// <param name="blnIsMandatory"></param>
        /// <param name="blnShowSkipButton"></param>
        /// <param name="blnShowRemindLaterButton"></param>
        public static void AutoUpdate(bool blnNeedSetMandatory, bool blnIsMandatory, bool blnShowSkipButton, bool blnShowRemindLaterButton, int intLanguageID)
        {
            string strUrl = null;
            try
            {
                // Mandatory is a static AutoUpdater setting, so when blnNeedSetMandatory is false
                // it keeps whatever an earlier call set.
                if (blnNeedSetMandatory)
                {
                    AutoUpdater.Mandatory = blnIsMandatory;
                }
                AutoUpdater.ShowSkipButton = blnShowSkipButton;
                AutoUpdater.ShowRemindLaterButton = blnShowRemindLaterButton;
                // The custom handler is attached only when the check does not come from the About
                // page. While it is subscribed, AutoUpdater raises the event instead of showing
                // its own dialogs.
                if (!gVar.gblnIsFromAboutPage)
                {
                    AutoUpdater.CheckForUpdateEvent += new AutoUpdater.CheckForUpdateEventHandler(AutoUpdaterOnCheckForUpdateEvent);
                }
                // The language ID picks the update manifest: one for simplified Chinese, one for
                // traditional Chinese, and English for any other ID.
                switch (intLanguageID)
                {
                    case gConst.LANGUAGE_SIMPLIFIED_CHINESE:
                        strUrl = "http://www.vendor.example/download/upgrade/seltalor/upgrade.xml";
                        break;
                    case Const.LANGUAGE_TRADITIONAL_CHINESE:
                        strUrl = "http://www.vendor.example/download/upgrade/seltalor/upgrade_traditional.xml";//繁体
                        break;
                    default:
                        strUrl = "http://www.vendor.example/download/upgrade/seltalor/upgrade_english.xml";//默认英文
                        break;
                }
                // The check runs in the background; results arrive through the event handler, not
                // as a return value.
                AutoUpdater.Start(strUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //回调函数
        public static void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            try
            {
                // Three outcomes. An available update shows the library's update form. No update
                // shows a message only for About-page checks and only once. An error shows a
                // message once.
                if (args.Error == null)
                {
                    if (args.IsUpdateAvailable)
                    {
                        AutoUpdater.ShowUpdateForm(args);
                    }
                    else if (gVar.gblnIsFromAboutPage && !gVar.gblnAlreadyShowMsgForNoNeedUpgrade)
                    {
                        // The flag is set before the message is shown so the "already up to date"
                        // notice appears only once while the flag stays true.
                        gVar.gblnAlreadyShowMsgForNoNeedUpgrade = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30205"));//30205:当前已经是最新版本，无需更新。
                    }
                }
                else if (!gVar.gblnAlreadyShowMsgForNoNeedUpgrade)
                {
                    // Error messages share the same once-only flag as the "no update" notice, so
                    // after either has been shown, later errors stay silent.
                    gVar.gblnAlreadyShowMsgForNoNeedUpgrade = true;
                    // A WebException gets the localized "cannot reach server" text; any other
                    // error shows its raw message.
                    if (args.Error is WebException)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30206"));//30206服务器不可用或无法连接到互联网。
                    }
                    else
                    {
                        MessageBox.Show(args.Error.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载客户
        /// <summary>
        /// 加载客户
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadCustomer(ComboBox cbo, bool blnShowReservedCustomer, bool blnOnlyForExclusivePrice = false, bool blnAddEmptyItem = true, string strKeyword = null)
        {
            string strSql;
            string strOldValue = null;
            try
            {
                // Remembers the current selection so it can be restored after the list is
                // reloaded.
                if (cbo.SelectedValue != null)
                {
                    strOldValue = cbo.SelectedValue.ToString();
                }
                // Active customers (type 1 or 3, status_id 1) of the current owner, returned as
                // customer_id/customer_name columns for the combo's bindings.
                strSql = "select row_id as customer_id,cs_name as customer_name  from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and (type=1 or type=3) and status_id=1 ";

                //显示预留客户
                if (!blnShowReservedCustomer)
                {
                    // Reserved customers are excluded unless the caller asks for them.
                    strSql += " and is_reserved=0 ";
                }

                if (blnOnlyForExclusivePrice)
                {
                    // Restricts to customers on the personalised price level, for exclusive-price
                    // screens.
                    strSql += " and price_level_id=" + gConst.PRICE_LEVEL_PERSONALISED;
                }
                if (strKeyword != null && strKeyword.Length > 0)
                {
                    // gFun.SqlLike supplies the match clause for the optional name keyword.
                    strSql += " and cs_name " + gFun.SqlLike(strKeyword);
                }
                // Reserved customers sort first, then the rest by name.
                strSql += " order by is_reserved desc,cs_name asc ";
                // Passes false for blnNeedShowDefaultValue so nothing is auto-selected; the old
                // value is restored below instead.
                cboLoadFromDB(cbo, strSql, blnAddEmptyItem, false);
                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 加载往来单位数据到ObservableCollection，会带出地址和联系人信息，用于搜索匹配往来单位，应用于报价、销售、购货等
        /// </summary>
        /// <param name="col"></param>
        /// <param name="cbo"></param>
        public static void LoadCSToCollection(ObservableCollection<CustomerClass> col, ComboBox cbo, bool blnIsCustomer, bool blnShowReserved = false, bool blnOnlyForExclusivePrice = false, bool blnAddEmptyItem = true)
        {
            string strSql;
            string strOldValue = null;
            MySqlDataReader mrdRead = null;
            int intTmpValue = 0;
            string strReservedCustomer1 = null;
            string strReservedCustomer2 = null;

            try
            {
                // Remembers the selection before col is cleared and rebound, so it can be put back
                // afterwards.
                if (cbo.SelectedValue != null)
                {
                    strOldValue = cbo.SelectedValue.ToString();
                }
                // col is cleared in place, so any control or filter that already holds this
                // collection sees the new contents.
                col.Clear();
                if (blnAddEmptyItem)
                {
                    // Blank first item with a null name. The type-ahead filter skips it because
                    // its name is null.
                    CustomerClass cls = new CustomerClass();
                    cls.id = null;
                    cls.code = null;
                    cls.name = null;
                    col.Add(cls);
                }

                // CloseCnn is called before a reader is opened on MysqlClass.Connection.
                MysqlClass.CloseCnn();

                if (blnIsCustomer)
                {
                    // Reserved customers get these localized names instead of their database
                    // names.
                    strReservedCustomer1 = gFun.ReadTextFromLanguage("10518");
                    strReservedCustomer2 = gFun.ReadTextFromLanguage("10519");
                }

                //加载，带地址和联系人
                strSql = "select distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code,customer_supplier.is_reserved,customer_supplier.description"+
                     ", (SELECT GROUP_CONCAT(CONCAT_WS(',',customer_supplier_addr.contact,customer_supplier_addr.mobile,customer_supplier_addr.tel,wechat,customer_supplier_addr.email) SEPARATOR '|')  from customer_supplier_addr where  customer_supplier.row_id = customer_supplier_addr.customer_supplier_id  GROUP BY customer_supplier_addr.customer_supplier_id) as addr_combination "+
                    " from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and customer_supplier.status_id=1 ";

                // addr_combination, built in the query above, joins each address row's contact,
                // mobile, tel, wechat and email with commas and separates rows with "|", for
                // example "c1,m1|c2,e2". CONCAT_WS skips NULL fields, and a customer with no
                // address rows yields NULL. The customer branch matches type 1 or 3; the supplier
                // branch matches type 2.
                if (blnIsCustomer)
                {
                    strSql += " and (customer_supplier.type=1 or customer_supplier.type=3)";
                    //显示预留客户
                    if (!blnShowReserved)
                    {
                        strSql += " and is_reserved=0 ";
                    }
                    if (blnOnlyForExclusivePrice)
                    {
                        strSql += " and price_level_id=" + gConst.PRICE_LEVEL_PERSONALISED;
                    }
                }
                else
                {
                    strSql += " and customer_supplier.type=2";
                }
                strSql += " order by is_reserved desc,cs_name asc ";
                // This reader stays open through the loop and is closed in finally. No other
                // command is run on the connection until then.
                mrdRead = new MySqlCommand(strSql, MysqlClass.Connection).ExecuteReader();
                while (mrdRead.Read())
                {
                    CustomerClass cls = new CustomerClass();
                    cls.id = mrdRead["row_id"].ToString();
                    if (blnIsCustomer)
                    {
                        // is_reserved is compared with the reserved-customer constants. Reserved
                        // retail and wholesale customers get a null code and the localized name
                        // loaded above.
                        intTmpValue = int.Parse(mrdRead["is_reserved"].ToString());
                        if (intTmpValue == gConst.RESERVED_CUSTOMER_RETAIL)
                        {
                            cls.code = null;
                            cls.name = strReservedCustomer1;
                        }
                        else if (intTmpValue == gConst.RESERVED_CUSTOMER_WHOLESALE)
                        {
                            cls.code = null;
                            cls.name = strReservedCustomer2;
                        }
                        else
                        {
                            cls.code = mrdRead["cs_code"].ToString();
                            cls.name = mrdRead["cs_name"].ToString();
                        }
                    }
                    else
                    {
                        cls.code = mrdRead["cs_code"].ToString();
                        cls.name = mrdRead["cs_name"].ToString();
                    }

                    // A NULL addr_combination becomes an empty string through DBNull.ToString, so
                    // the filter's Contains call has a string to work with.
                    cls.addr_and_contact_combanation = mrdRead["addr_combination"].ToString();

                    // Display text is the name plus the code in brackets, e.g. name "North Store"
                    // with code "012" gives "North Store (012)". Reserved customers show the name
                    // only.
                    cls.code_and_name = cls.name;
                    if (cls.code != null)
                    {
                        cls.code_and_name += " (" + cls.code + ")";
                    }
                    col.Add(cls);
                }
                // Bound after the whole list is built; the restore below picks the old row if its
                // id is still present.
                cbo.ItemsSource = col;
                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader on every path, including after an exception mid-read.
                if (mrdRead != null)
                {
                    if (!mrdRead.IsClosed)
                    {
                        mrdRead.Close();
                    }
                    mrdRead = null;
                }
            }
        }
        #endregion
        #region 加载供应商
        /// <summary>
        /// 加载供应商
        /// </summary>
        /// <param name="col"></param>
        /// <param name="cbo"></param>
        public static void LoadSupplierToCol(ObservableCollection<SupplierClass> col, ComboBox cbo, bool blnAddEmptyItem = true)
        {
            string strOldValue = null;

            string strSql;
            MySqlDataReader mrdRead = null;

            try
            {
                if (cbo.SelectedValue != null)
                {
                    strOldValue = cbo.SelectedValue.ToString();
                }
                // col is cleared in place and refilled; the optional blank first item has a null
                // id and name.
                col.Clear();
                if (blnAddEmptyItem)
                {
                    SupplierClass cls = new SupplierClass();
                    cls.supplier_id = null;
                    cls.supplier_name = null;
                    col.Add(cls);
                }

                MysqlClass.CloseCnn();
                // Type 2 or 3 rows, so type 3 entries appear in both customer and supplier lists;
                // sorted by name with no reserved-row handling.
                strSql = "select distinct row_id as supplier_id,cs_name as supplier_name  from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and (type=2 or type=3) and status_id=1 ";
                strSql += " order by cs_name asc ";
                mrdRead = new MySqlCommand(strSql, MysqlClass.Connection).ExecuteReader();
                while (mrdRead.Read())
                {
                    SupplierClass cls = new SupplierClass();
                    cls.supplier_id = mrdRead["supplier_id"].ToString();
                    cls.supplier_name = mrdRead["supplier_name"].ToString();
                    col.Add(cls);
                }
                cbo.ItemsSource = col;
                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mrdRead != null)
                {
                    if (!mrdRead.IsClosed)
                    {
                        mrdRead.Close();
                    }
                    mrdRead = null;
                }
            }
        }
        #endregion
        #region 通知更新往来单位
        public static void SetFlagOfSupplier(bool blnNeedRefresh)
        {
            try
            {
                // Sets each of the five supplier-dependent screens' refresh flags to the given
                // value.
                gVar.NeedRefreshSupplier_PO = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierStatement = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierDue = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePayment = blnNeedRefresh;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void SetFlagOfCustomer(bool blnNeedRefresh)
        {
            try
            {
                // Raises the refresh flags of the seven customer-dependent screens.
                gVar.NeedRefreshCustomer_SO = true;
                gVar.NeedRefreshCustomer_Invoice = true;
                gVar.NeedRefreshCustomer_CustomerStatement = true;
                gVar.NeedRefreshCustomer_CustomerDue = true;
                gVar.NeedRefreshCustomer_GrossProfit = true;
                gVar.NeedRefreshCustomer_ReceivePayment = true;
                gVar.NeedRefreshCustomer_ExclusivePrice = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 获取最近采购单价
        /// <summary>
        /// 获取最近采购单价，用于销售出库时
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <param name="blnIsSmallUnit"></param>
        /// <returns></returns>
        public static string GetLatestPurchasePrice(string strGoodsID, string strUnitID,bool blnIsSmallUnit)
        {
            string strPrice = null;
            decimal decPrice;
            decPrice = 0;
            MySqlDataReader mrdRead = null;
            bool blnNeedFinalProcess = false;
            try
            {
                // Reads the goods record's stored purchase prices with a parameterized query.
                MySqlCommand cmdGoods = new MySqlCommand("select purchase_price,purchase_price_big_unit,unit_conversion_rate from goods where goods_id=@goods_id", MysqlClass.Connection);
                cmdGoods.Parameters.AddWithValue("@goods_id", strGoodsID);
                mrdRead = cmdGoods.ExecuteReader();
                if (mrdRead.Read())
                {
                    // For the small unit, purchase_price is rounded to PriceDP decimal places,
                    // e.g. 3.456 with PriceDP 2 gives 3.46. Otherwise purchase_price_big_unit is
                    // used.
                    if (blnIsSmallUnit)
                    {
                        strPrice = Math.Round(decimal.Parse(mrdRead["purchase_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                    else
                    {
                        //先从大单位取
                        strPrice = Math.Round(decimal.Parse(mrdRead["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        if (strPrice == null || strPrice.Length <= 0)
                        {
                            decimal decRate = Math.Round(decimal.Parse(mrdRead["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                            decimal decPurchasePrice = Math.Round(decimal.Parse(mrdRead["purchase_price"].ToString()), gVar.SysPara.PriceDP); ;
                            strPrice = Math.Round(decRate * decPurchasePrice, gVar.SysPara.PriceDP).ToString();
                        }
                    }
                }
                // The reader is closed before the fallback query because a MySQL connection allows
                // only one open reader at a time.
                if (mrdRead != null)
                {
                    if (!mrdRead.IsClosed)
                    {
                        mrdRead.Close();
                    }
                    mrdRead = null;
                }

                //如果还没取到单价，则从出入库数据取
                if (strPrice == null || strPrice.Length <= 0)
                {
                    blnNeedFinalProcess = true;
                }
                else
                {
                    // A non-zero stored price is kept; a zero price falls through to the
                    // transaction history below.
                    decPrice = Math.Round(decimal.Parse(strPrice), gVar.SysPara.PriceDP);
                    if (decPrice == 0)
                    {
                        blnNeedFinalProcess = true;
                    }
                }

                if (blnNeedFinalProcess)
                {
                    // Fallback: price_after_discount of the newest stock_io row by voucher_date
                    // for the same goods and unit, with voucher_type_id 12.
                    MySqlCommand cmdStockIO = new MySqlCommand("select price_after_discount from stock_io where goods_id=@goods_id and unit_id=@unit_id and voucher_type_id=12 order by voucher_date desc  limit 0,1 ", MysqlClass.Connection);
                    cmdStockIO.Parameters.AddWithValue("@goods_id", strGoodsID);
                    cmdStockIO.Parameters.AddWithValue("@unit_id", strUnitID);
                    object objPrice = cmdStockIO.ExecuteScalar();
                    // No row or a NULL price leaves decPrice at zero.
                    strPrice = (objPrice == null || objPrice == DBNull.Value) ? null : objPrice.ToString();
                    if (strPrice == null || strPrice.Length <= 0)
                    {
                        decPrice = 0;
                    }
                    else
                    {
                        decPrice = Math.Round(decimal.Parse(strPrice), gVar.SysPara.PriceDP);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mrdRead != null)
                {
                    if (!mrdRead.IsClosed)
                    {
                        mrdRead.Close();
                    }
                    mrdRead = null;
                }
                // Final shaping runs even after an exception. A zero price, including the
                // untouched initial zero, returns null; any other price returns its rounded
                // decimal text.
                if (decPrice == 0)
                {
                    strPrice = null;
                }
                else
                {
                    strPrice = decPrice.ToString();
                }
            }
            return strPrice;
        }
        #endregion
        #region 更新自定义栏目字段
        /// <summary>
        /// 更新自定义栏目字段
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="intStartIndex"></param>
        public static void UpdateUDFTitle(DataGrid grd, int intStartIndex)
        {
            try
            {
                // Five consecutive grid columns starting at intStartIndex map to goods UDF1 to
                // UDF5; with a start of 6, columns 6 to 10 are used. The grid must have at least
                // intStartIndex+5 columns, or indexing throws and the remaining columns are left
                // as they were.
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    // An enabled UDF column is shown with the user-defined name as header; a
                    // disabled one is collapsed and keeps its old header.
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 设置保存按钮的上显示
        public static void SetSaveButtonContent(Button obtn, int intOPType)
        {
            try
            {
                // Add mode gets its own label; every other operation type shows the save label.
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    obtn.Content = gFun.ReadTextFromLanguage("10276");
                }
                else
                {
                    obtn.Content = gFun.ReadTextFromLanguage("10066");//保存
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 汇总数据，可用于汇总报表及其它
        public static void SummaryAmount(DataSet ds, string strFiledName, TextBlock txt, bool blnIsAmount = true)
        {
            decimal decTotalAmount;
            decTotalAmount = 0;
            try
            {
                string strTemp;
                int intDecimalPlaces;
                // Sums one column over every row of the first table. Each value must parse as a
                // decimal; a NULL cell becomes "" and makes decimal.Parse throw, so the text block
                // is not updated.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    strTemp = ds.Tables[0].Rows[i][strFiledName].ToString();
                    decTotalAmount += decimal.Parse(strTemp);
                }
                // Amounts round to AmountDP places and quantities to QtyDP places, both taken from
                // system parameters.
                if (blnIsAmount)
                {
                    intDecimalPlaces = gVar.SysPara.AmountDP;
                }
                else
                {
                    intDecimalPlaces = gVar.SysPara.QtyDP;
                }
                decTotalAmount = Math.Round(decTotalAmount, intDecimalPlaces);


                // "N" format adds group separators in the current culture, e.g. 1234.5 with 2
                // places shows as "1,234.50" in an English culture.
                txt.Text = string.Format("{0:N" + intDecimalPlaces.ToString() + "}", decTotalAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载品牌
        public static void cboLoadBrand(ComboBox cbo)
        {
            try
            {
                // The owner's brands sorted by name, loaded through cboLoadFromDB with its default
                // blank first row.
                string strSql = "select brand_id,brand_name from brand where owner_id=" + gVar.gstrOwnerID + " order by brand_name ";
                cboLoadFromDB(cbo, strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载年份
        /// <summary>
        /// 加载年份
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="intYearStart"></param>
        public static void cboLoadYear(ComboBox cbo, int intYearStart = 2010)
        {
            try
            {
                // Adds years from the current year down to intYearStart, newest first, as strings.
                for (int i = System.DateTime.Now.Year; i >= intYearStart; i--)
                {
                    cbo.Items.Add(i.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载月份
        /// <summary>
        /// 加载月份
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadMoth(ComboBox cbo)
        {
            try
            {
                // Adds "1" to "12", so item index equals month minus one.
                for (int i = 1; i <= 12; i++)
                {
                    cbo.Items.Add(i.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载货品状态
        /// <summary>
        /// 加载货品状态
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadGoodsStatus(ComboBox cbo, int intDefaultIndex = 1)
        {
            try
            {
                // Three localized status entries; the default index 1 selects the second.
                cbo.Items.Clear();
                cbo.Items.Add(gFun.ReadTextFromLanguage("10058"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10059"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10060"));
                cbo.SelectedIndex = intDefaultIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载每页显示几条记录
        /// <summary>
        /// 加载每页显示几条记录
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadPaging(ComboBox cbo, int intDefaultIndex = 0)
        {
            try
            {
                // One Int16 column of four page sizes. The table goes to DataContext, not
                // ItemsSource, so the items appear only through the control's own ItemsSource
                // binding.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("rows_of_show", typeof(Int16)));

                cbo.Items.Clear();

                dt.Rows.Add(gConst.PAGING_10);
                dt.Rows.Add(gConst.PAGING_20);
                dt.Rows.Add(gConst.PAGING_50);
                dt.Rows.Add(gConst.PAGING_100);
                cbo.DataContext = dt;
                // Four rows, so indexes 0 to 3 are accepted; a larger index leaves the selection
                // unchanged.
                if (intDefaultIndex < dt.Rows.Count)
                {
                    cbo.SelectedIndex = intDefaultIndex;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 加载单据设置
        /// <summary>
        /// 加载单据设置
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        public static void LoadVoucherSettings(bool blnNeedCloseCnn)
        {
            MySqlDataReader mrdTemp = null;
            try
            {
                // When blnNeedCloseCnn is true, CloseCnn is called both before the query and in
                // finally. LoadSysParameters passes false because it is in the middle of its own
                // work on the connection.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                // Defaults to false, so an owner without a voucher_no_start_letter row gets
                // voucher numbers without time.
                gVar.SysPara.VoucherNoIncludeTime = false;
                mrdTemp = new MySqlCommand("select is_included_time from voucher_no_start_letter where owner_id=" + gVar.gstrOwnerID, MysqlClass.Connection).ExecuteReader();
                if (mrdTemp.Read())
                {
                    // Only the stored value 1 turns the time part on; any other value turns it
                    // off.
                    if (int.Parse(mrdTemp["is_included_time"].ToString()) == 1)
                    {
                        gVar.SysPara.VoucherNoIncludeTime = true;
                    }
                    else
                    {
                        gVar.SysPara.VoucherNoIncludeTime=false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mrdTemp != null)
                {
                    if (!mrdTemp.IsClosed)
                    {
                        mrdTemp.Close();
                    }
                    mrdTemp = null;
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        #endregion
        #region 加载系统设置参数
        /// <summary>
        /// 加载系统设置参数
        /// </summary>
        public static void LoadSysParameters()
        {
            MySqlDataReader mrdTemp = null;
            int intEnabledUDFCount;
            int intPriceLevelID;
            string strPriceName = null;
            try
            {
                // A fresh parameter object replaces the old one, so any field not assigned below
                // keeps sysParaClass's own default.
                gVar.SysPara = new sysParaClass();
                mrdTemp = new MySqlCommand("select * from sys_para where owner_id=" + gVar.gstrOwnerID + " limit 0,1", MysqlClass.Connection).ExecuteReader();
                // If the owner has no sys_para row, none of the fields below are set.
                if (mrdTemp.Read())
                {
                    // Each flag column follows the same rule: 0 means false and any other integer
                    // means true. A NULL column makes int.Parse throw and stops loading at that
                    // field.
                    if (int.Parse(mrdTemp["enabled_double_units"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledDoubleUnits = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledDoubleUnits = true;
                    }

                    if (int.Parse(mrdTemp["default_full_payment_for_sales_bill"].ToString()) == 0)
                    {
                        gVar.SysPara.DefaultFullPaymentForSaleBill = false;
                    }
                    else
                    {
                        gVar.SysPara.DefaultFullPaymentForSaleBill = true;
                    }

                    if (int.Parse(mrdTemp["enabled_single_row_discount"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledSingleRowDiscount = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledSingleRowDiscount = true;
                    }
                    // The enabled_whole_discount column feeds the EnabledAdjustment flag.
                    if (int.Parse(mrdTemp["enabled_whole_discount"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledAdjustment = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledAdjustment = true;
                    }
                    if (int.Parse(mrdTemp["allow_negative_inventory"].ToString()) == 0)
                    {
                        gVar.SysPara.AllowNegativeInventory = false;
                    }
                    else
                    {
                        gVar.SysPara.AllowNegativeInventory = true;
                    }
                    if (int.Parse(mrdTemp["enabled_barcode"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledBarcode = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledBarcode = true;
                    }
                    if (int.Parse(mrdTemp["enabled_goods_location"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsLocation = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsLocation = true;
                    }

                    // These decimal places drive rounding elsewhere, e.g. PriceDP and
                    // ConversationRateDP in GetLatestPurchasePrice and AmountDP and QtyDP in
                    // SummaryAmount.
                    gVar.SysPara.QtyDP = int.Parse(mrdTemp["qty_decimal_places"].ToString());
                    gVar.SysPara.ConversationRateDP = int.Parse(mrdTemp["conversation_rate_decimal_places"].ToString());
                    gVar.SysPara.UnitCostDP = int.Parse(mrdTemp["unitcost_decimal_places"].ToString());
                    gVar.SysPara.PriceDP = int.Parse(mrdTemp["price_decimal_places"].ToString());
                    gVar.SysPara.AmountDP = int.Parse(mrdTemp["amount_decimal_places"].ToString());

                    gVar.SysPara.DefaultShowRecentMonthsForQuery = int.Parse(mrdTemp["default_show_recent_months_for_query"].ToString());
                    // A stored 0 is replaced by -3, so callers never receive zero for this
                    // setting.
                    if (gVar.SysPara.DefaultShowRecentMonthsForQuery == 0)
                    {
                        gVar.SysPara.DefaultShowRecentMonthsForQuery = -3;
                    }


                    if (int.Parse(mrdTemp["so_separate_ship_date"].ToString()) == 0)
                    {
                        gVar.SysPara.SeparateShipDateSO = false;
                    }
                    else
                    {
                        gVar.SysPara.SeparateShipDateSO = true;
                    }

                    // Counts enabled UDFs; a UDF name is read only when its flag is on.
                    // EnabledGoodsUDF below is true if at least one of the five is enabled.
                    intEnabledUDFCount = 0;
                    if (int.Parse(mrdTemp["enabled_goods_udf1"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF1 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF1 = true;
                        gVar.SysPara.GoodsUDFName1 = mrdTemp["goods_udf_name1"].ToString();
                        intEnabledUDFCount++;
                    }

                    if (int.Parse(mrdTemp["enabled_goods_udf2"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF2 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF2 = true;
                        gVar.SysPara.GoodsUDFName2 = mrdTemp["goods_udf_name2"].ToString();
                        intEnabledUDFCount++;
                    }
                    if (int.Parse(mrdTemp["enabled_goods_udf3"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF3 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF3 = true;
                        gVar.SysPara.GoodsUDFName3 = mrdTemp["goods_udf_name3"].ToString();
                        intEnabledUDFCount++;
                    }
                    if (int.Parse(mrdTemp["enabled_goods_udf4"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF4 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF4 = true;
                        gVar.SysPara.GoodsUDFName4 = mrdTemp["goods_udf_name4"].ToString();
                        intEnabledUDFCount++;
                    }
                    if (int.Parse(mrdTemp["enabled_goods_udf5"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF5 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF5 = true;
                        gVar.SysPara.GoodsUDFName5 = mrdTemp["goods_udf_name5"].ToString();
                        intEnabledUDFCount++;
                    }
                    if (intEnabledUDFCount > 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF = false;
                    }
                }

                // Closed before the next query because only one reader can be open on the
                // connection.
                if (mrdTemp != null)
                {
                    if (!mrdTemp.IsClosed)
                    {
                        mrdTemp.Close();
                    }
                    mrdTemp = null;
                }

                //加载自定义价格字段
                gVar.SysPara.EnabledCustomPriceType1 = false;
                // All five custom price flags start false, so levels that are missing or disabled
                // in the database stay off.
                gVar.SysPara.EnabledCustomPriceType2 = false;
                gVar.SysPara.EnabledCustomPriceType3 = false;
                gVar.SysPara.EnabledCustomPriceType4 = false;
                gVar.SysPara.EnabledCustomPriceType5 = false;
                // Enabled price levels at or above PRICE_LEVEL_CUSTOM1, ascending. The switch maps
                // the five custom constants to their slots and ignores any other id.
                mrdTemp = new MySqlCommand("select * from customer_price_level where owner_id=" + gVar.gstrOwnerID + " and is_enabled=1  and price_level_id>=" + gConst.PRICE_LEVEL_CUSTOM1 + " order by price_level_id asc ", MysqlClass.Connection).ExecuteReader();
                while (mrdTemp.Read())
                {
                    intPriceLevelID = int.Parse(mrdTemp["price_level_id"].ToString());
                    strPriceName = mrdTemp["price_level_name"].ToString();
                    switch (intPriceLevelID)
                    {
                        case gConst.PRICE_LEVEL_CUSTOM1:
                            gVar.SysPara.EnabledCustomPriceType1 = true;
                            gVar.SysPara.CustomPriceTypeName1 = strPriceName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM2:
                            gVar.SysPara.EnabledCustomPriceType2 = true;
                            gVar.SysPara.CustomPriceTypeName2 = strPriceName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM3:
                            gVar.SysPara.EnabledCustomPriceType3 = true;
                            gVar.SysPara.CustomPriceTypeName3 = strPriceName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM4:
                            gVar.SysPara.EnabledCustomPriceType4 = true;
                            gVar.SysPara.CustomPriceTypeName4 = strPriceName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM5:
                            gVar.SysPara.EnabledCustomPriceType5 = true;
                            gVar.SysPara.CustomPriceTypeName5 = strPriceName;
                            break;
                        default:
                            break;
                    }
                }

                // The reader is closed before LoadVoucherSettings(false) runs on the same
                // connection to fill VoucherNoIncludeTime.
                if (mrdTemp != null)
                {
                    if (!mrdTemp.IsClosed)
                    {
                        mrdTemp.Close();
                    }
                    mrdTemp = null;
                }

                //单据
                LoadVoucherSettings(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes whichever reader is still open if an exception interrupted loading.
                if (mrdTemp != null)
                {
                    if (!mrdTemp.IsClosed)
                    {
                        mrdTemp.Close();
                    }
                    mrdTemp = null;
                }
            }
        }
        #endregion

        #region 小提示
        /// <summary>
        /// 显示小提示
        /// </summary>
        /// <param name="strMsg"></param>
        public static void ShowTooltip(string strMsg)
        {
            try
            {
                // Closing and reopening moves the tooltip to the current mouse point, since
                // MousePoint placement is worked out when it opens. It requires InitSmallTooltip
                // to have run first.
                gVar.SmallTooltip.IsOpen = false;
                gVar.SmallTooltip.Content = strMsg;
                gVar.SmallTooltip.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 复制并显示
        /// </summary>
        /// <param name="strText"></param>
        public static void CopyAndShowTooltip(string strText)
        {
            try
            {
                // Empty text does nothing. Otherwise the text goes to the clipboard and the
                // tooltip shows a localized prefix followed by gFun.SngQuote of the text.
                if (strText.Length > 0)
                {
                    gVar.SmallTooltip.IsOpen = false;
                    Clipboard.SetDataObject(strText);
                    ShowTooltip(gFun.ReadTextFromLanguage("30324") + " " + gFun.SngQuote(strText));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 初始化小提示
        /// </summary>
        public static void InitSmallTooltip()
        {
            try
            {
                // Created only once and reused by every later call; it opens at the mouse, offset
                // 20 right and 30 down, at least 100 wide.
                if (gVar.SmallTooltip == null)
                {
                    gVar.SmallTooltip = new System.Windows.Controls.ToolTip();
                    gVar.SmallTooltip.Placement = PlacementMode.MousePoint;
                    gVar.SmallTooltip.PlacementRectangle = new Rect(0, 0, 0, 0);
                    gVar.SmallTooltip.HorizontalOffset = 20;
                    gVar.SmallTooltip.VerticalOffset = 30;
                    gVar.SmallTooltip.MinWidth = 100;
                    gVar.SmallTooltip.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 下拉列表赋值
        /// <summary>
        /// 下拉列表赋值
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="strSql"></param>
        /// <param name="blnAddVoidItem"></param>
        /// <param name="blnNeedShowDefaultValue"></param>
        /// <param name="intShowingIndex"></param>
        public static void cboLoadFromDB(ComboBox cbo, string strSql,bool blnAddVoidItem=true,bool blnNeedShowDefaultValue=false,int intShowingIndex=0)
        {            
            try
            {
                // CloseCnn is called before the query and again in finally.
                MysqlClass.CloseCnn();
                DataTable dt = new DataTable();
                dt = MysqlClass.GetDataTable(strSql);

                // A blank row of all-DBNull fields goes in at index 0, so the combo's first entry
                // is empty and every real row moves down one index.
                if (blnAddVoidItem)
                {
                    DataRow newRow = dt.NewRow();//如果dt加入了新行则计数会加1
                    dt.Rows.InsertAt(newRow, 0);
                }                

                // Bound to the table's DefaultView, so the combo shows the rows through that view.
                cbo.ItemsSource = dt.DefaultView;

                // intShowingIndex counts the blank row, so with blnAddVoidItem index 1 picks the
                // first real row. An out-of-range index falls back to 0, e.g. 4 items and index 5
                // selects index 0.
                if (blnNeedShowDefaultValue)
                {
                    if (cbo.Items.Count > 0 && intShowingIndex<cbo.Items.Count)
                    {                       
                        cbo.SelectedIndex = intShowingIndex;
                    }
                    else
                    {
                        cbo.SelectedIndex = 0;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }
        #endregion

        #region GetTotalWarehouse
        /// <summary>
        /// 直接取数据库的。
        /// </summary>
        public static int GetTotalWarehouse()
        {
            int intCount = 0;
            try
            {
                // Counts rows with is_valid 1; if the value cannot be parsed, 0 is returned after
                // the message.
                intCount = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from warehouse where is_valid=1 "));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intCount;
        }

        #endregion


        #region 加载仓库到全局变量

        /// <summary>
        /// 加载仓库到全局变量,查询由比较多的地方使用，装入到gcolWarehouse，不用每次查询了。
        /// </summary>
        public static void LoadWarehouseFromDB()
        {
            MySqlDataReader myData = null;
            try
            {
                // The cache is cleared before reloading so a second call does not duplicate
                // warehouses.
                if (gVar.glstWarehouse.Count > 0)
                {
                    gVar.glstWarehouse.Clear();//加载数据钱先清空，避免重复添加了
                }

                
                // Ordered by warehouse_id; GetWarehouseID searches this cached list instead of the
                // database.
                myData = new MySqlCommand("select * from warehouse where owner_id=" + gVar.gstrOwnerID + " order by warehouse_id", MysqlClass.Connection).ExecuteReader();
                while (myData.Read())
                {
                    WarehouseClass warehouse = new WarehouseClass();
                    warehouse.WarehouseID = myData["warehouse_id"].ToString();
                    warehouse.WarehouseName = myData["warehouse_name"].ToString();
                    gVar.glstWarehouse.Add(warehouse);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader if it is still open, also after an exception.
                if (myData != null && !myData.IsClosed)
                {
                    myData.Close();
                    myData = null;
                }
            }
        }
        #endregion

        #region 根据仓库名称取仓库ID
        /// <summary>
        /// 根据仓库名称取仓库ID，应用于导入excel
        /// </summary>
        /// <param name="strWarehouseName"></param>
        /// <returns></returns>
        public static string GetWarehouseID(string strWarehouseName)
        {
            string strWarehouseID=null;
            try
            {
                // Linear search using string.Compare, which is case-sensitive; the first match
                // wins. Returns null when no name matches or the cache was never loaded.
                for (int i = 0; i < gVar.glstWarehouse.Count; i++)
                {
                    if (string.Compare(strWarehouseName, gVar.glstWarehouse[i].WarehouseName) == 0)
                    {
                        strWarehouseID = gVar.glstWarehouse[i].WarehouseID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strWarehouseID;
        }

        #endregion

        #region 初始化INI

        /// <summary>
        /// 初始化INI
        /// </summary>
        public static void InitINIFile()
        {
            try
            {
                // Each INI object is created once, with a path relative to the application's base
                // directory.
                if (gVar.giniConfig == null)
                {
                    gVar.giniConfig = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "Resources\\Config\\config.ini");
                }
                if (gVar.giniLocal == null)
                {
                    gVar.giniLocal = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "Local\\local_config.ini");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 取单据显示的编号
        /// <summary>
        /// 取单据显示的编号(考虑到意外失败或退出，因此采用事先放码，只需要加载单据的时候就可以放码了)
        /// Max_No为最大值。
        /// </summary>
        /// <param name="intVoucherType"></param>
        /// <param name="blnNeedUpdateMaxNoOnDB"></param>
        /// <param name="blnIsReturn"></param>
        /// <returns></returns>
        public static string GetNewVoucherNo(int intVoucherType, bool blnNeedUpdateMaxNoOnDB = true, bool blnIsReturn = false)
        {
            string strNewVoucherNo = null;
            string strFiledName;
            string strNoInfo;
            string strCurDateTime;
            string strMaxValue;
            string strUserID = "-1";

            try
            {
                // Maps the voucher type to the column in voucher_no_start_letter that holds its
                // prefix. Sales bills and purchase receipts use a separate prefix column for
                // returns. An unknown type returns "" without touching the database.
                switch (intVoucherType)
                {
                    case gConst.DOC_TYPE_QTN:
                        strFiledName = "sq";
                        break;
                    case gConst.DOC_TYPE_SB:
                        if (blnIsReturn)
                        {
                            strFiledName = "sale_bill_return";
                        }
                        else
                        {
                            strFiledName = "sale_bill";
                        }
                        break;
                    case gConst.DOC_TYPE_SO:
                        strFiledName = "sale_order";
                        break;
                    case gConst.DOC_TYPE_RECEIVE_PAYMENT:
                        strFiledName = "receipt";
                        break;
                    case gConst.DOC_TYPE_MAKE_PAYMENT:
                        strFiledName = "payment_bill";
                        break;
                    case gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        if (blnIsReturn)
                        {
                            strFiledName = "pi_return";
                        }
                        else
                        {
                            strFiledName = "pi";
                        }
                        break;
                    case gConst.DOC_TYPE_PO:
                        strFiledName = "po";
                        break;
                    case gConst.DOC_TYPE_EXPENSE:
                        strFiledName = "expense";
                        break;

                    case gConst.DOC_TYPE_INCOME:
                        strFiledName = "income";
                        break;
                    case gConst.DOC_TYPE_INVENTORY_TRANSFER:
                        strFiledName = "goods_transfer";
                        break;

                    case gConst.DOC_TYPE_INVENTORY_ADJUSTMENT:
                        strFiledName = "stock_count";
                        break;

                    case gConst.DOC_TYPE_IGR:
                        strFiledName = "internal_stockin";
                        break;
                    case gConst.DOC_TYPE_IGI:
                        strFiledName = "internal_stockout";
                        break;
                    default:
                        return "";
                }

                strNoInfo = MysqlClass.GetOneFieldValue("select "+strFiledName+" from voucher_no_start_letter where owner_id=" + gVar.gstrOwnerID + "  limit 0,1");

                // Date part as yyyyMMdd, plus HHmm when VoucherNoIncludeTime is on, giving 8 or 12
                // digits.
                strCurDateTime = DateTime.Now.Year.ToString() + string.Format("{0:D2}", DateTime.Now.Month) + string.Format("{0:D2}", DateTime.Now.Day);
                if (gVar.SysPara.VoucherNoIncludeTime)
                {
                    strCurDateTime += string.Format("{0:D2}", DateTime.Now.Hour) + string.Format("{0:D2}", DateTime.Now.Minute);
                }
                // The counter is the highest max_no for this type, owner and current year, so
                // numbering restarts each year. Returns share a counter with their base type
                // because the lookup uses only intVoucherType.
                strMaxValue = MysqlClass.GetOneFieldValue("select max(max_no) as max_value from voucher_no where voucher_type_id="+intVoucherType.ToString() +" and owner_id=" + gVar.gstrOwnerID + " and year_of_voucher=" + DateTime.Now.Year.ToString());
                if (strMaxValue == null || strMaxValue.Length <= 0)
                {
                    strMaxValue = "1";
                }
                else
                {
                    // The next number is the stored maximum plus one; with no rows yet it starts
                    // at 1.
                    strMaxValue = (int.Parse(strMaxValue) + 1).ToString();//移到这里，更好，避免出现冲突
                }
                // Reserves the number by inserting a new voucher_no row, so later calls see it
                // even if this voucher is never saved. The user id is -1 when no user is logged
                // in.
                if (blnNeedUpdateMaxNoOnDB)
                {
                    if (gVar.gUser != null)
                    {
                        strUserID = gVar.gUser.UserID.ToString();
                    }
                    MysqlClass.ExecuteSQL("insert into voucher_no(voucher_type_id,owner_id,year_of_voucher,max_no,user_id) values(" + intVoucherType.ToString() + "," + gVar.gstrOwnerID + "," + DateTime.Now.Year.ToString() + "," + strMaxValue + "," + strUserID + ")");
                }

                // Example: prefix "SB", date part D and a stored max of 41 give "SB" + D + ".42".
                strNewVoucherNo = strNoInfo + strCurDateTime + "." + strMaxValue;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strNewVoucherNo;
        }
        #endregion
        #region 判断是否超出试用数量限制
        /// <summary>
        /// 单据类，比如销售报价、销售订单、销售出库、收款单等
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public static bool IsOverRestrictedQtyOfVoucher(string strTableName, bool blnShowMsg = true)
        {
            string strSql;
            string strTotal;
            bool blnCanNotEdit = false;
            try
            {
                //在线试用，且已经过了过期时间 实现限制新增数据功能
                if (gVar.gblnIsUsingOnlineTrial && gVar.gblnHasExpired)
                {
                    // Applies only to an online trial that has expired. It counts this owner's
                    // rows created today, comparing created_datetime as Y-m-d against
                    // gFun.FormatDate of the current date.
                    strSql = "select count(*) as total from " + strTableName + " where owner_id=" + gVar.gstrOwnerID + " and DATE_FORMAT(created_datetime,'%Y-%m-%d') =" + gFun.SngQuote(gFun.FormatDate(DateTime.Now)) + "";
                    strTotal = MysqlClass.GetOneFieldValue(strSql);
                    if (strTotal != null && strTotal.Length > 0)
                    {
                        strSql = "select restricted_qty_of_voucher from owner  where owner_id=" + gVar.gstrOwnerID;
                        string strQty = MysqlClass.GetOneFieldValue(strSql);
                        // Blocked once today's count reaches the owner's limit; with a limit of 5,
                        // the 5th record already created today blocks the next one.
                        if (int.Parse(strTotal) >= int.Parse(strQty))
                        {
                            
                            blnCanNotEdit = true;
                            if (blnShowMsg)
                            {
                                // The "?" in the localized message is replaced by the limit.
                                MessageBox.Show(gFun.ReadTextFromLanguage("30207").Replace("?", strQty));
                            }
                        }
                    }
                }
                else
                {
                    // Outside an expired trial the check always allows editing.
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
            return blnCanNotEdit;
        }
        #endregion
        #region 判断是否超出试用数量限制
        /// <summary>
        /// 其它类，如客户、供应商、货品等
        /// </summary>
        /// <param name="strTableName"></param>
        /// <returns></returns>
        public static bool IsOverRestrictedQtyOfOthers(string strTableName, bool blnShowMsg = true)
        {
            string strSql;
            string strTotal;
            string strQty;
            bool blnCanNotEdit = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial && gVar.gblnHasExpired)
                {
                    // Unlike the voucher check, this counts all of the owner's rows regardless of
                    // date; for goods only rows with is_valid 1 count.
                    strSql = "select count(*) as total from  " + strTableName + " where owner_id=" + gVar.gstrOwnerID;
                    if (strTableName.Equals("goods"))
                    {
                        strSql += " and is_valid=1 ";
                    }
                    strTotal = MysqlClass.GetOneFieldValue(strSql);
                    if (strTotal != null && strTotal.Length > 0)
                    {
                        strSql = "select restricted_qty_of_others from owner  where owner_id=" + gVar.gstrOwnerID;
                        strQty = MysqlClass.GetOneFieldValue(strSql);
                        // The same rule as for vouchers: the count at or above
                        // restricted_qty_of_others blocks further additions.
                        if (int.Parse(strTotal) >= int.Parse(strQty))
                        {
                            blnCanNotEdit = true;
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30207").Replace("?", strQty));
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
            return blnCanNotEdit;
        }
        #endregion

        #region 自动滚屏
        /// <summary>
        /// 此方法可以让数据行滚动到可视区域（如果它们还不在可视区域中）。该方法的参数应为被显示行的索引号。
        /// </summary>
        /// <param name="grd"></param>
        /// <param name="intIndex"></param>
        public static void DatagridScrollIntoRow(DataGrid grd, int intIndex)
        {
            try
            {
                // Scrolls only when no row container exists for the index, which is the case when
                // virtualization has not generated it off screen. UpdateLayout first brings the
                // generator up to date.
                if (grd.ItemContainerGenerator.ContainerFromIndex(intIndex) == null)
                {
                    grd.UpdateLayout();
                    grd.ScrollIntoView(grd.Items[intIndex]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region TopForLayout

        /// <summary>
        /// 各个窗体的Top
        /// </summary>
        /// <returns></returns>
        public static double GetTopForLayout()
        {
            double dblTop = 100;
            try
            {
                double dblScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                // At 1080 pixels of screen height or more the top is fixed at 100. From 900 it is
                // 7% of the height (960 gives 67); below 900 it is 5% (768 gives 38).
                if (dblScreenHeight >= 1080)
                {
                    dblTop = 100;
                }
                else if (dblScreenHeight >= 900)
                {
                    dblTop = Math.Round(dblScreenHeight * 0.07, 0);
                }
                else
                {
                    dblTop = Math.Round(dblScreenHeight * 0.05, 0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dblTop;
        }

        #endregion

        #region 用户是否已经使用过结算方式

        /// <summary>
        /// 用户是否已经使用过结算方式
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        public static bool IsUsedSA(string strID)
        {
            bool blnUsed = false;
            try
            {
                // An account counts as used when at least one money_io row references it.
                if (MysqlClass.ExistedData("select * from money_io where settlement_account_id= " + strID + "  limit 0,1"))
                {
                    blnUsed = true; return blnUsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnUsed;
        }

        #endregion
    }
}
