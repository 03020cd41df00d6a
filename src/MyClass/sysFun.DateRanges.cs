/*
 * Provides static helpers on sysFun for goods batch numbers, VIP license checks and report filter
 * controls. The batch methods find a batch id for a goods id and batch number, either by scanning
 * a preloaded DataTable or by querying goods_batch_no scoped to gVar.gstrOwnerID. When asked, they
 * insert the missing batch and read its new id back through MysqlClass. The license methods read
 * gVar.gLicense and the trial flags to allow a feature or to show a lock icon. The combo loaders
 * fill ItemsSource with IDTextClass id and text pairs, and the GetDateRangeByType methods switch
 * on those ids to set DatePicker values from DateTime.Now or from per-user ini values. Every
 * method catches exceptions from its body and shows the message in a MessageBox.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using seltalor.GoodsFolder;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        // strExpirationDate     : 批次过期日期,格式yyyy-mm-dd
        // strDisplayedDiplayed  : 批次过期日期显示格式, 用户自定义格式,user defined format
        public static string InsertAndGetBatchID(DataTable dtblAllBatch, int intGoodsID, string strBatchNo, bool blnNeedInsertIfNotExistedBatchNo, string strExpirationDate = null, string strDisplayedExpirationDate = "")
        {
            int i;
            string strSQL;
            string strBatchID = null;
            bool blnFound = false;

            try
            {
                // A null, empty or whitespace-only batch number returns null before the table or
                // the database is touched. Only this emptiness test trims; the match and the
                // insert below use strBatchNo exactly as passed.
                if (strBatchNo == null || strBatchNo.Trim().Length <= 0)
                {
                    return null;
                }

                // Linear scan of the cached rows, matched only on goods_id and batch_no; the first
                // match wins and ends the loop. string.Equals here is ordinal and case-sensitive,
                // so "a1" does not match "A1". A goods_id cell that int.Parse cannot read throws,
                // and the catch below then leaves strBatchID null.
                for (i = 0; i < dtblAllBatch.Rows.Count; i++)
                {
                    if ((int.Parse(dtblAllBatch.Rows[i]["goods_id"].ToString()) == intGoodsID) && dtblAllBatch.Rows[i]["batch_no"].ToString().Equals(strBatchNo))
                    {
                        strBatchID = dtblAllBatch.Rows[i]["batch_id"].ToString();
                        blnFound = true;
                        break;
                    }
                }

                // 启用了批次过期日期
                bool blnEnabledBatchExpirationDate = gVar.SysPara.EnabledExpirationDate && strExpirationDate != null && strExpirationDate.Length > 0;

                // If the batch is not in the table and no insert was requested, nothing is written
                // and null is returned.
                if (!blnFound)
                {
                    if (blnNeedInsertIfNotExistedBatchNo)
                    {

                        // 新增批次号
                        strSQL = "insert into goods_batch_no(owner_id,goods_id,batch_no";

                        // The column list and the values list are both guarded by the same flag,
                        // so the two optional columns and their values always appear together and
                        // in the same order. If only one side is changed, the column and value
                        // counts no longer match.
                        if (blnEnabledBatchExpirationDate)
                        {
                            strSQL += ",expiration_date,displayed_expiration_date";
                        }

                        // Text values pass through gFun.SngQuote, while the owner id and the goods
                        // id are appended as they are.
                        strSQL = strSQL + ") values(" + gVar.gstrOwnerID + "," + intGoodsID.ToString() + "," + gFun.SngQuote(strBatchNo);

                        if (blnEnabledBatchExpirationDate)
                        {
                            strSQL = strSQL + "," + gFun.SngQuote(strExpirationDate) + "," + gFun.SngQuote(strDisplayedExpirationDate);
                        }

                        strSQL += ")";

                        // A row count of zero or less counts as a failed insert, and null is
                        // returned at once.
                        if (MysqlClass.ExecuteSQL(strSQL, null, false) <= 0)
                        {
                            return null;
                        }

                        // The insert does not return the generated id, so it is read back by goods
                        // id, batch number and owner. This relies on that combination matching the
                        // new row.
                        strSQL = "select batch_id from goods_batch_no where goods_id=" + intGoodsID.ToString() + " and batch_no=" + gFun.SngQuote(strBatchNo) + " and owner_id=" + gVar.gstrOwnerID;
                        strBatchID = MysqlClass.GetOneFieldValue(strSQL, false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // The result is the id found in the table, the id read back after an insert, or null
            // when nothing was found or inserted, or when an exception occurred before either
            // happened.
            return strBatchID;
        }

        // iMsgID: MsgID of select_batch_no_window.xaml
        public static void HandelOnSelectBatchNo(int intMsgID, UserControl oUC, object sender, ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strWarehouesID = null)
        {
            int i;
            int intRowIndex = -1;
            SelectBatchNoWindow oSelectBatchNoWindow;

            try
            {
                // The clicked button's Tag carries the SN of the grid row it belongs to. If sender
                // is not a Button, or Tag is null, the dereference throws and is reported by the
                // catch.
                String strWhichFlag = (sender as System.Windows.Controls.Button).Tag.ToString();
                if (strWhichFlag == null || strWhichFlag.Length <= 0) return;

                // The wait cursor is set before the row search and the window construction. This
                // method does not clear it itself, including on the early returns below.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Rows without a GoodsID are skipped, so a button on an empty row opens
                    // nothing. The first row whose SN equals the tag is used.
                    if ((mcolGoodsChose[i].GoodsID != null) && (mcolGoodsChose[i].SN.Equals(strWhichFlag)))
                    {
                        intRowIndex = i;
                        break;
                    }
                }

                // If no row matched, the method returns silently and no window is shown.
                if (intRowIndex < 0) return;

                // The dialog is owned by the window that hosts the user control. The cast throws
                // if that host is not a MainWindow.
                oSelectBatchNoWindow = new SelectBatchNoWindow
                {
                    Owner = (MainWindow)System.Windows.Window.GetWindow(oUC)
                };

                // ReceiveData has to come before ShowDialog so the window already has the message
                // id, row index, row object and warehouse when it opens. ShowDialog then blocks
                // until the user closes it.
                oSelectBatchNoWindow.ReceiveData(oUC, intMsgID, intRowIndex, mcolGoodsChose[intRowIndex], strWarehouesID);
                oSelectBatchNoWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static string GetBatchID(string strGoodsID, string strBatchNo)
        {
            string strBatchID = null;

            try
            {
                // The goods id is parsed as a long and written back in invariant form, so " 007"
                // becomes 7 and non-numeric text throws. In that case the catch shows the message
                // and null is returned.
                strBatchID = MysqlClass.GetOneFieldValue("select batch_id from goods_batch_no where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + long.Parse(strGoodsID).ToString(System.Globalization.CultureInfo.InvariantCulture) + " and batch_no=" + gFun.SngQuote(strBatchNo), false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strBatchID;
        }

        // strExpirationDate     : 批次过期日期,格式yyyy-mm-dd
        // strDisplayedDiplayed  : 批次过期日期显示格式, 用户自定义格式,user defined format
        public static string InsertAndGetBatchID(string strGoodsID, string strBatchNo, bool blnNeedInsertIfNotExistedBatchNo, string strExpirationDate = null, string strDisplayedExpirationDate = "")
        {
            string strSQL;
            string strBatchID = null;

            try
            {
                if (strBatchNo == null || strBatchNo.Trim().Length <= 0)
                {
                    return null;
                }

                // 启用了批次过期日期
                bool blnEnabledBatchExpirationDate = gVar.SysPara.EnabledExpirationDate && strExpirationDate != null && strExpirationDate.Length > 0;

                // Normalises the goods id the same way as GetBatchID, so every statement below
                // gets a plain integer literal. A value that cannot be parsed throws and ends in
                // the catch with a null result.
                strGoodsID = long.Parse(strGoodsID).ToString(System.Globalization.CultureInfo.InvariantCulture);

                // The existence check queries the database directly, unlike the other overload,
                // and trims the batch number.
                strSQL = "select batch_id from goods_batch_no where goods_id=" + strGoodsID + " and batch_no=" + gFun.SngQuote(strBatchNo.Trim()) + " and owner_id=" + gVar.gstrOwnerID;
                strBatchID = MysqlClass.GetOneFieldValue(strSQL, false);

                // A null or empty field value counts as "no such batch".
                if (strBatchID == null || strBatchID.Length <= 0)
                {
                    // When the batch is missing and no insert is requested, strBatchID stays as
                    // returned by the lookup.
                    if (blnNeedInsertIfNotExistedBatchNo)
                    {
                        // 新增批次号
                        strSQL = "insert into goods_batch_no(owner_id,goods_id,batch_no";

                        if (blnEnabledBatchExpirationDate)
                        {
                            strSQL += ",expiration_date,displayed_expiration_date";
                        }

                        // Same statement shape as the DataTable overload. The column list and the
                        // values list must stay paired under blnEnabledBatchExpirationDate.
                        strSQL = strSQL + ") values(" + gVar.gstrOwnerID + "," + strGoodsID + "," + gFun.SngQuote(strBatchNo);

                        if (blnEnabledBatchExpirationDate)
                        {
                            strSQL = strSQL + "," + gFun.SngQuote(strExpirationDate) + "," + gFun.SngQuote(strDisplayedExpirationDate);
                        }

                        strSQL += ")";
                        // Any count of zero or less is treated as a failed insert and returns
                        // null.
                        if (MysqlClass.ExecuteSQL(strSQL, null, false) <= 0)
                        {
                            return null;
                        }

                        // The generated id is read back with the same three keys, because the
                        // insert does not return it.
                        strSQL = "select batch_id from goods_batch_no where goods_id=" + strGoodsID + " and batch_no=" + gFun.SngQuote(strBatchNo) + " and owner_id=" + gVar.gstrOwnerID;
                        strBatchID = MysqlClass.GetOneFieldValue(strSQL, false);
                    }
                }
                else
                {
                    // 已经存在, 如果批次号启用了批次过期日期,且过期日期不一样, 则更新过期日期
                    if (gVar.SysPara.EnabledExpirationDate && blnEnabledBatchExpirationDate)
                    {
                        // Checks whether the existing row already holds exactly these two
                        // expiration values. Only if it does not is the update run, so an
                        // unchanged batch causes no write.
                        strSQL = "select batch_id from goods_batch_no where goods_id=" + strGoodsID + " and batch_no=" + gFun.SngQuote(strBatchNo.Trim()) + " and owner_id=" + gVar.gstrOwnerID + " and expiration_date=" + gFun.SngQuote(strExpirationDate) + " and displayed_expiration_date=" + gFun.SngQuote(strDisplayedExpirationDate);
                        if (!MysqlClass.ExistedData(strSQL, false))
                        {
                            strSQL = "update goods_batch_no set expiration_date=" + gFun.SngQuote(strExpirationDate) + " ,displayed_expiration_date=" + gFun.SngQuote(strDisplayedExpirationDate) + " where goods_id = " + strGoodsID + " and batch_no=" + gFun.SngQuote(strBatchNo.Trim()) + " and owner_id=" + gVar.gstrOwnerID;
                            // Only a negative count fails the update here. Zero affected rows is
                            // accepted, unlike the insert, which needs at least one. On failure
                            // null is returned even though the batch id was found.
                            if (MysqlClass.ExecuteSQL(strSQL, null, false) < 0)
                            {
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Returns the found or newly read id, or null for the cases above.
            return strBatchID;
        }

        // VIP    is used only in VIP feature
        // return : true - can use VIP, false - can not use VIP.
        public static bool CanUseVIPFeature(int intForWhichEdition = 0, bool blnShowMsg = true, bool blnIsFreight = false, bool blnIsInventoryAlert = false, bool blnIsSmallChange = false)
        {
            bool blnResult = false;
            bool blnHasExpired = false;

            string strMsg = null;

            try
            {
                // The trial check comes first. An online trial or a local trial flag of 1 allows
                // the feature unless the trial has expired, whatever the edition arguments say.
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired)
                    {
                        blnHasExpired = true;
                        blnResult = false;
                    }
                    else
                        blnResult = true;
                }
                else if (gVar.gLicense != null)
                {
                    // Edition type 1 is refused for every feature, before intForWhichEdition or
                    // the per-feature flags are looked at.
                    if (gVar.gLicense.EditionType == 1)
                    {
                        blnResult = false;
                    }
                    else if (intForWhichEdition == 1)
                    {
                        // When intForWhichEdition is 1, editions 3 and 5 pass outright. Any other
                        // edition passes only through a per-feature license flag that matches the
                        // feature being asked about. Example: edition 2 with blnIsFreight true and
                        // CanUsePurchaseShipping 1 gives true, but the same call with blnIsFreight
                        // false gives false.
                        if (gVar.gLicense.EditionType == 3 || gVar.gLicense.EditionType == 5)
                            blnResult = true;
                        else
                        {
                            blnResult = false;
                            if (blnIsFreight && gVar.gLicense.CanUsePurchaseShipping == 1)
                            {
                                blnResult = true;
                            }
                            if (blnIsInventoryAlert && gVar.gLicense.CanUseInventoryAlert == 1)
                            {
                                blnResult = true;
                            }
                            // 混合进位使用许可
                            if (blnIsSmallChange && gVar.gLicense.CanUseSmallChange == 1)
                            {
                                blnResult = true;
                            }
                        }
                    }
                    else
                        blnResult = true;
                }
                else
                    blnResult = true;

                // Only a refusal can prompt the user. Text 10660 is shown for an expired trial and
                // 10708 otherwise. Answering Yes calls BuyNow, but the returned value stays false
                // either way.
                if (!blnResult)
                {
                    if (blnShowMsg)
                    {
                        if (blnHasExpired)
                            strMsg = gFun.ReadTextFromLanguage("10660");
                        else
                            strMsg = gFun.ReadTextFromLanguage("10708");

                        if (MessageBox.Show(strMsg, "", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            BuyNow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        // VIP    is used only in VIP feature
        public static void VIPIconsVisible(System.Windows.Controls.Image img, int intForWhichEdition = 0, bool blnIsFreight = false)
        {
            try
            {
                // Visible means the feature is shown as locked, which mostly mirrors
                // CanUseVIPFeature. It differs in some cases: the edition 1 test comes after the
                // intForWhichEdition check, only the freight flag is considered, and a null
                // license shows the icon. For example, edition 1 with intForWhichEdition 1,
                // blnIsFreight true and CanUsePurchaseShipping 1 hides the icon, although
                // CanUseVIPFeature refuses that edition.
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired)
                        img.Visibility = System.Windows.Visibility.Visible;
                    else
                        img.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (gVar.gLicense != null)
                {
                    // Same edition rule as CanUseVIPFeature: editions 3 and 5 unlock everything
                    // that has intForWhichEdition 1. Other editions unlock only freight, through
                    // CanUsePurchaseShipping.
                    if (intForWhichEdition == 1)
                    {
                        if (gVar.gLicense.EditionType == 3 || gVar.gLicense.EditionType == 5)    // 门店专业版和旗舰店用户
                            img.Visibility = System.Windows.Visibility.Collapsed;
                        else
                        {
                            img.Visibility = System.Windows.Visibility.Visible;
                            if (blnIsFreight && gVar.gLicense.CanUsePurchaseShipping == 1)
                            {
                                img.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    }
                    else if (gVar.gLicense.EditionType == 1)     // 免费版
                        img.Visibility = System.Windows.Visibility.Visible;
                    else
                        img.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                    img.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadDateRangeForStatement(System.Windows.Controls.ComboBox cbo, int intStartFrom = 1)
        {
            List<IDTextClass> ds = new List<IDTextClass>();

            try
            {
                ds.Clear();

                // Each option is added only when its type code is at least intStartFrom, so
                // raising intStartFrom drops every option whose code is lower. The list keeps the
                // order of these statements, not the numeric order of the codes. Each id is the
                // type code as a decimal string, the same value the GetDateRangeByType methods
                // switch on after it is turned back into an int.
                if (gConst.DATE_RANGE_TYPE_TODAY >= intStartFrom)        // 今天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_TODAY.ToString(), text = gFun.ReadTextFromLanguage("20021") });

                if (gConst.DATE_RANGE_TYPE_7DAYS >= intStartFrom)         // 最近 7 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_7DAYS.ToString(), text = gFun.ReadTextFromLanguage("20022") });

                if (gConst.DATE_RANGE_TYPE_10DAYS >= intStartFrom)        // 最近 10 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_10DAYS.ToString(), text = gFun.ReadTextFromLanguage("20023") });

                if (gConst.DATE_RANGE_TYPE_15DAYS >= intStartFrom)        // 最近 15 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_15DAYS.ToString(), text = gFun.ReadTextFromLanguage("20024") });

                if (gConst.DATE_RANGE_TYPE_30DAYS >= intStartFrom)        // 最近 30 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_30DAYS.ToString(), text = gFun.ReadTextFromLanguage("20025") });

                if (gConst.DATE_RANGE_TYPE_60DAYS >= intStartFrom)        // 最近 60 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_60DAYS.ToString(), text = gFun.ReadTextFromLanguage("20026") });

                if (gConst.DATE_RANGE_TYPE_90DAYS >= intStartFrom)        // 最近 90 天
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_90DAYS.ToString(), text = gFun.ReadTextFromLanguage("20027") });

                if (gConst.DATE_RANGE_TYPE_THIS_MONTH >= intStartFrom)         // 本月(至今天)
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_THIS_MONTH.ToString(), text = gFun.ReadTextFromLanguage("20028") });

                if (gConst.DATE_RANGE_TYPE_LAST_MONTH >= intStartFrom)        // 上个月(整月)
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_LAST_MONTH.ToString(), text = gFun.ReadTextFromLanguage("20029") });

                if (gConst.DATE_RANGE_TYPE_LAST_2MONTH >= intStartFrom)        // 前两个月(整月)
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_LAST_2MONTH.ToString(), text = gFun.ReadTextFromLanguage("20030") });

                if (gConst.DATE_RANGE_TYPE_LAST_3MONTH >= intStartFrom)        // 前三个月(整月)
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_LAST_3MONTH.ToString(), text = gFun.ReadTextFromLanguage("20031") });

                if (gConst.DATE_RANGE_TYPE_THIS_YEAR >= intStartFrom)         // 今年(至今天)
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_THIS_YEAR.ToString(), text = gFun.ReadTextFromLanguage("20032") });

                if (gConst.DATE_RANGE_TYPE_CUSTOM >= intStartFrom)     // 自定义
                    ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_CUSTOM.ToString(), text = gFun.ReadTextFromLanguage("20033") });

                // Replaces any previous ItemsSource. No item is selected here, so the caller picks
                // the initial range.
                cbo.ItemsSource = ds;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadDateRangeForList(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> ds = new List<IDTextClass>();

            try
            {
                ds.Clear();

                // Only today and the last 7 days come from gConst. The forward-looking options use
                // literal ids 21 to 24 instead.
                ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_TODAY.ToString(), text = gFun.ReadTextFromLanguage("20021") });  // 当天
                ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_7DAYS.ToString(), text = gFun.ReadTextFromLanguage("20022") });   // 最近7天

                // The single-picker GetDateRangeByTypeForList has a literal case for 24, which
                // sets the start to the first day of the current year. It has no literal cases for
                // 21 to 23.
                ds.Add(new IDTextClass() { id = 21.ToString(), text = gFun.ReadTextFromLanguage("11638") });  // 下周
                ds.Add(new IDTextClass() { id = 22.ToString(), text = gFun.ReadTextFromLanguage("11639") });  // 下月
                ds.Add(new IDTextClass() { id = 23.ToString(), text = gFun.ReadTextFromLanguage("11640") });  // 下季
                ds.Add(new IDTextClass() { id = 24.ToString(), text = gFun.ReadTextFromLanguage("11641") });   // 明年

                // The custom range is always last. Selecting it makes the range methods load the
                // saved START_DATE and END_DATE.
                ds.Add(new IDTextClass() { id = gConst.DATE_RANGE_TYPE_CUSTOM.ToString(), text = gFun.ReadTextFromLanguage("20033") });   // 自定义

                cbo.ItemsSource = ds;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadSalesPaymentStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> ds = new List<IDTextClass>();

            try
            {
                ds.Clear();

                // A leading blank item with a null id, selected at index 0 below, so the combo
                // opens with no status chosen.
                ds.Add(new IDTextClass() { id = null, text = "" });
                // With pickup licensed and picking enabled in the system parameters, status 0 and
                // status 1 get the same two texts as cboLoadPickingStatus. Otherwise a single id 0
                // entry is shown with text 11271 and id 1 is not offered.
                if (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1 && gVar.SysPara.EnabledPicking)
                {
                    ds.Add(new IDTextClass() { id = 0.ToString(), text = gFun.ReadTextFromLanguage("10968") });
                    ds.Add(new IDTextClass() { id = 1.ToString(), text = gFun.ReadTextFromLanguage("10969") });
                }
                else
                {
                    ds.Add(new IDTextClass() { id = 0.ToString(), text = gFun.ReadTextFromLanguage("11271") });
                }
                // Partly paid, paid and overpaid use gConst codes, which follow whichever unpaid
                // or picking entries were added above.
                ds.Add(new IDTextClass() { id = gConst.STATUS_PARTIALLY_PAID.ToString(), text = gFun.ReadTextFromLanguage("11272") });
                ds.Add(new IDTextClass() { id = gConst.STATUS_PAID.ToString(), text = gFun.ReadTextFromLanguage("11273") });
                ds.Add(new IDTextClass() { id = gConst.STATUS_OVERPAYMENT.ToString(), text = gFun.ReadTextFromLanguage("11274") });

                cbo.ItemsSource = ds;
                cbo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadPurchasePaymentStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> ds = new List<IDTextClass>();

            try
            {
                ds.Clear();

                // Same blank first entry as the sales list. Here the unpaid status uses
                // gConst.STATUS_UNPAID rather than a literal 0.
                ds.Add(new IDTextClass() { id = null, text = "" });
                ds.Add(new IDTextClass() { id = gConst.STATUS_UNPAID.ToString(), text = gFun.ReadTextFromLanguage("11308") });
                ds.Add(new IDTextClass() { id = gConst.STATUS_PARTIALLY_PAID.ToString(), text = gFun.ReadTextFromLanguage("11309") });
                ds.Add(new IDTextClass() { id = gConst.STATUS_PAID.ToString(), text = gFun.ReadTextFromLanguage("11310") });
                ds.Add(new IDTextClass() { id = gConst.STATUS_OVERPAYMENT.ToString(), text = gFun.ReadTextFromLanguage("11311") });

                cbo.ItemsSource = ds;
                cbo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadPickingStatus(System.Windows.Controls.ComboBox cbo)
        {
            List<IDTextClass> ds = new List<IDTextClass>();

            try
            {
                ds.Clear();

                // Blank entry first, then picking states 0, 1 and 2 as literal ids.
                ds.Add(new IDTextClass() { id = null, text = "" });
                ds.Add(new IDTextClass() { id = 0.ToString(), text = gFun.ReadTextFromLanguage("10968") });
                ds.Add(new IDTextClass() { id = 1.ToString(), text = gFun.ReadTextFromLanguage("10969") });
                ds.Add(new IDTextClass() { id = 2.ToString(), text = gFun.ReadTextFromLanguage("11003") });

                cbo.ItemsSource = ds;
                cbo.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void GetDateRangeByTypeForStatement(int intMsgID, int intDateRangeTypeID, System.Windows.Controls.DatePicker dateFrom, System.Windows.Controls.DatePicker dateTo)
        {
            try
            {
                string strFromDate;
                string strToDate;
                // An unrecognised type leaves both pickers as they were. Every value built from
                // DateTime.Now keeps the current time of day, so the pickers are not set to
                // midnight.
                switch (intDateRangeTypeID)
                {
                    case gConst.DATE_RANGE_TYPE_TODAY:     // 当天
                        dateFrom.SelectedDate = DateTime.Now;
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_7DAYS:       // 最近 7 天
                        // Subtracts whole days from now. On the 20th the start is the 13th, so
                        // with today included the range covers 8 calendar days.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_10DAYS:       // 最近 10 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-10);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_15DAYS:       // 最近 15 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-15);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_30DAYS:       // 最近 30 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-30);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_60DAYS:       // 最近 60 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-60);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_90DAYS:       // 最近 90 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-90);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_THIS_MONTH:     // 本月(至今天)
                        // AddDays(1 - Day) moves back to the 1st of the month. On the 20th it
                        // subtracts 19 days.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_MONTH:      // 上个月
                        // The start is the 1st of this month moved back one month, and the end is
                        // the day before the 1st of this month. Run on 20 March, this gives 1
                        // February to the last day of February, so only whole months are covered.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_2MONTH:     // 前两个月
                        // Same end as the last-month case, with the start two months back. This
                        // spans the two whole months before the current one.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_3MONTH:     // 前三个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_THIS_YEAR:     // 今年(至今天)
                        // Subtracts DayOfYear - 1 days. On day 45 it goes back 44 days to 1
                        // January.
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-DateTime.Now.DayOfYear + 1);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_CUSTOM:    // 自定义
                        // The custom start is read from the ini value stored for this message id
                        // and user. A missing or unparsable value falls back to the 1st of the
                        // month three months back, the same start as the last-three-months case.
                        strFromDate = ReadIniByMsgIDAndUser(intMsgID, "START_DATE", "");
                        if (strFromDate.Length > 0 && gFun.IsDate(strFromDate))
                        {
                            dateFrom.SelectedDate = gFun.StrToDate(strFromDate);
                        }
                        else
                        {
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        }
                        // The end date is read the same way and falls back to now when it is
                        // missing or invalid.
                        strToDate = ReadIniByMsgIDAndUser(intMsgID, "END_DATE", "");
                        if (strToDate.Length > 0 && gFun.IsDate(strToDate))
                        {
                            dateTo.SelectedDate = gFun.StrToDate(strToDate);
                        }
                        else
                        {
                            dateTo.SelectedDate = DateTime.Now;
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        public static void GetDateRangeByTypeForList(int intMsgID, int intDateRangeTypeID, System.Windows.Controls.DatePicker dateFrom)
        {
            try
            {
                string strFromDate;

                // Sets only the start date. Types without a case here, such as the 10, 15, 30, 60
                // and 90 day ranges, leave the picker unchanged.
                switch (intDateRangeTypeID)
                {
                    case gConst.DATE_RANGE_TYPE_TODAY:     // 当天
                        dateFrom.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_7DAYS:       // 最近 7 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        break;
                    case gConst.DATE_RANGE_TYPE_THIS_MONTH:     // 本月(至今天)
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_MONTH:      // 上个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_2MONTH:     // 前两个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_3MONTH:     // 前三个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        break;
                    // This is the literal id 24 from cboLoadDateRangeForList. Because C# rejects
                    // duplicate case labels, none of the gConst codes in this switch can also be
                    // 24.
                    case 24:     // 今年(至今天)
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-DateTime.Now.DayOfYear + 1);
                        break;
                    // Same saved START_DATE and fallback as the statement version. No end date is
                    // read in this overload.
                    case gConst.DATE_RANGE_TYPE_CUSTOM:    // 自定义
                        strFromDate = ReadIniByMsgIDAndUser(intMsgID, "START_DATE", "");
                        if (strFromDate.Length > 0 && gFun.IsDate(strFromDate))
                        {
                            dateFrom.SelectedDate = gFun.StrToDate(strFromDate);
                        }
                        else
                        {
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        public static void GetDateRangeByTypeForList(int intMsgID, int intDateRangeTypeID, System.Windows.Controls.DatePicker dateFrom, System.Windows.Controls.DatePicker dateTo)
        {
            try
            {
                string strFromDate;
                string strToDate;

                // Its cases and results match GetDateRangeByTypeForStatement, including the custom
                // fallbacks and leaving both pickers unchanged for an unknown type. It has no case
                // for the literal ids used by cboLoadDateRangeForList.
                switch (intDateRangeTypeID)
                {
                    case gConst.DATE_RANGE_TYPE_TODAY:     // 当天
                        dateFrom.SelectedDate = DateTime.Now;
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_7DAYS:       // 最近 7 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_10DAYS:       // 最近 10 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-10);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_15DAYS:       // 最近 15 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-15);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_30DAYS:       // 最近 30 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-30);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_60DAYS:       // 最近 60 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-60);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_90DAYS:       // 最近 90 天
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-90);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_THIS_MONTH:     // 本月(至今天)
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_MONTH:      // 上个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                        // The end is the last day of the previous month, found as one day before
                        // the 1st of the current month.
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_2MONTH:     // 前两个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-2);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_LAST_3MONTH:     // 前三个月
                        dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        dateTo.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddDays(-1);
                        break;
                    case gConst.DATE_RANGE_TYPE_THIS_YEAR:     // 今年(至今天)
                        dateFrom.SelectedDate = DateTime.Now.AddDays(-DateTime.Now.DayOfYear + 1);
                        dateTo.SelectedDate = DateTime.Now;
                        break;
                    case gConst.DATE_RANGE_TYPE_CUSTOM:    // 自定义
                        // Reads the saved custom range for this message id and user, and uses the
                        // same fallbacks as the statement version when a value is missing or not a
                        // date.
                        strFromDate = ReadIniByMsgIDAndUser(intMsgID, "START_DATE", "");
                        if (strFromDate.Length > 0 && gFun.IsDate(strFromDate))
                        {
                            dateFrom.SelectedDate = gFun.StrToDate(strFromDate);
                        }
                        else
                        {
                            dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-3);
                        }
                        strToDate = ReadIniByMsgIDAndUser(intMsgID, "END_DATE", "");
                        if (strToDate.Length > 0 && gFun.IsDate(strToDate))
                        {
                            dateTo.SelectedDate = gFun.StrToDate(strToDate);
                        }
                        else
                        {
                            dateTo.SelectedDate = DateTime.Now;
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

    }
}
