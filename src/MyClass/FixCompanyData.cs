/*
 * Repairs a company's older data inside one MySQL transaction, driven by per-owner flags in the
 * INI section NEED_FIX_OLD_DATA. FixOldData reads each flag, opens the transaction on
 * MysqlClass.Connection the first time a fix is due, and passes it to FixOldDataReturnNo and
 * UpdateOldDataIsTaxInclusive. The first raises this year's return-number counters in voucher_no
 * to the numbers already used in sb and pi. The second fills in is_tax_inclusive from the
 * gVar.SysPara tax settings. Both helpers reject owner IDs that IsNumericID refuses, since the ID
 * is written straight into the SQL text.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    public class FixCompanyData
    {
        /// <summary>
        /// Returns true when every pending fix succeeded or none was pending. A flag read as 1
        /// means the fix still has to run, and the return-number fix is skipped while
        /// gVar.gblnIsUsingOnlineTrial is set. If no flag is 1, no transaction is opened, nothing
        /// is written and the result is true.
        /// </summary>
        public static bool FixOldData(string strOwnerID)
        {
            // Stays null until a fix actually runs, so the finally block only commits or rolls
            // back when there is work in progress.
            MySqlTransaction trans = null;
            bool blnRtn = false;

            try
            {
                if (!gVar.gblnIsUsingOnlineTrial && sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_RETURN_NO-" + strOwnerID, 1) == 1)
                {
                    if (trans == null)
                    {
                        trans = MysqlClass.Connection.BeginTransaction();
                    }

                    blnRtn = FixOldDataReturnNo(trans, strOwnerID);
                    if (!blnRtn)
                    {
                        return false;
                    }
                }

                if (sysFun.ReadIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + strOwnerID, 1) == 1)
                {
                    // Reuses the transaction from the return-number fix when that fix ran, so both
                    // fixes commit or roll back together.
                    if (trans == null)
                    {
                        trans = MysqlClass.Connection.BeginTransaction();
                    }

                    // A negative result means a table update failed; returning here still passes
                    // through finally, which rolls the whole transaction back.
                    if (UpdateOldDataIsTaxInclusive(trans, strOwnerID) < 0)
                    {
                        blnRtn = false;
                        return false;
                    }
                }

                blnRtn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // A commit clears both flags to 0 even if only one was set, so neither fix runs
                // again for this owner; after a rollback the flags stay 1 and the fixes run again
                // on the next call.
                if (trans != null)
                {
                    if (blnRtn)
                    {
                        trans.Commit();
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_RETURN_NO-" + strOwnerID, 0);
                        sysFun.WriteIniByID("NEED_FIX_OLD_DATA", "NEED_FIX_IS_TAX_INCLUSIVE-" + strOwnerID, 0);
                    }
                    else
                    {
                        trans.Rollback();
                    }
                }
            }

            return blnRtn;
        }


        /// <summary>
        /// 解決舊資料的退貨單號原來重複的問題
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="strOwnerID"></param>
        /// <returns></returns>
        public static bool FixOldDataReturnNo(MySqlTransaction trans, string strOwnerID)
        {
            int intMaxNo, intMaxNoOfType;
            string strVoucherNo;
            string strSQL, strMaxNo;
            bool blnRtn = false;

            if (!IsNumericID(strOwnerID))
            {
                return false;
            }

            /*
            設銷售退貨的voucher_type_id=4 ( sb表的is_return = 1)
            設採購退貨的voucher_type_id=13 ( pi表的is_return = 1)

            select max(voucher_no) from sb where is_return=1
            先抽出數字部分的最大值，再找出目前typeid=4的最大值，若小於系統抽出來的最大值則更新。

            */
            try
            {
                //檢查sb表內是否有號碼比voucher_no表目前最大號碼大的退貨號
                strVoucherNo = MysqlClass.GetOneFieldValue("SELECT max(voucher_no) FROM sb where is_return=1 and owner_id=" + strOwnerID, false);
                // A null or empty result means the owner has no sales returns, so the sb check is
                // skipped.
                if (strVoucherNo != null && strVoucherNo.Length > 0)
                {
                    // Example: if the number taken from the right of the largest return voucher is
                    // 57 and this year's DOC_TYPE_SR counter is 40, a voucher_no row with max_no
                    // 57 is inserted; if the counter is already 57 or more, nothing is written.
                    intMaxNo = sysFun.ExtractNumberFromRight(strVoucherNo); //找出sb表內退貨號的最大號

                    // Only the current calendar year's counter is compared, and the query takes
                    // MAX over its rows, so inserting one row with a higher max_no is enough to
                    // lift the counter.
                    strMaxNo = MysqlClass.GetOneFieldValue("select max(max_no) from voucher_no where owner_id=" + strOwnerID + " and voucher_type_id=" + gConst.DOC_TYPE_SR.ToString() + " and year_of_voucher=" + DateTime.Now.Year.ToString(), false);
                    if (strMaxNo != null && strMaxNo.Length > 0)
                    {
                        // int.Parse throws on a non-integer value; the catch below shows the
                        // message and the method returns false. A missing counter counts as 0.
                        intMaxNoOfType = int.Parse(strMaxNo); //找出voucher_no表內目前退貨號的最大號
                    }
                    else
                    {
                        intMaxNoOfType = 0;
                    }

                    if (intMaxNo > intMaxNoOfType)
                    {
                        strSQL = "INSERT INTO voucher_no(owner_id,voucher_type_id,year_of_voucher,max_no,user_id) ";
                        strSQL += "values(" + strOwnerID + "," + gConst.DOC_TYPE_SR.ToString() + "," + DateTime.Now.Year.ToString() + "," + intMaxNo.ToString() + "," + gVar.gUser.UserID.ToString() + ")";

                        // The insert runs in the caller's transaction; a negative result stops
                        // before the pi check, and FixOldData then rolls back.
                        if (MysqlClass.ExecuteSQL(strSQL, trans, false) < 0)
                        {
                            return false;
                        }
                    }
                }
                //檢查pi表內是否有號碼比voucher_no表目前最大號碼大的退貨號
                strVoucherNo = MysqlClass.GetOneFieldValue("SELECT max(voucher_no) FROM pi where is_return=1 and owner_id=" + strOwnerID, false);
                if (strVoucherNo != null && strVoucherNo.Length > 0)
                {
                    // Same steps as for sb, applied to purchase returns in pi and the DOC_TYPE_PR
                    // counter.
                    intMaxNo = sysFun.ExtractNumberFromRight(strVoucherNo); //找出pi表內退貨號的最大號

                    strMaxNo = MysqlClass.GetOneFieldValue("select max(max_no) from voucher_no where owner_id=" + strOwnerID + " and voucher_type_id=" + gConst.DOC_TYPE_PR.ToString() + " and year_of_voucher=" + DateTime.Now.Year.ToString(), false);
                    if (strMaxNo != null && strMaxNo.Length > 0)
                    {
                        intMaxNoOfType = int.Parse(strMaxNo); //找出voucher_no表內目前退貨號的最大號
                    }
                    else
                    {
                        intMaxNoOfType = 0;
                    }

                    if (intMaxNo > intMaxNoOfType)
                    {
                        strSQL = "INSERT INTO voucher_no(owner_id,voucher_type_id,year_of_voucher,max_no,user_id) ";
                        strSQL += "values(" + strOwnerID + "," + gConst.DOC_TYPE_PR.ToString() + "," + DateTime.Now.Year.ToString() + "," + intMaxNo.ToString() + "," + gVar.gUser.UserID.ToString() + ")";

                        if (MysqlClass.ExecuteSQL(strSQL, trans, false) < 0)
                        {
                            return false;
                        }
                    }
                }

                blnRtn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRtn;
        }


        /// <summary>
        /// 修正舊資料，判斷是否有含稅，以讓報表把未稅分離出來
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="strOwnerID"></param>
        /// <returns></returns>
        public static int UpdateOldDataIsTaxInclusive(MySqlTransaction trans, string strOwnerID)
        {
            // Starts at -1 so an early exit reports failure; it is set to 1 only after all five
            // tables are handled.
            int intRtn = -1;
            int intIsTaxInclusive;
            int intSalesIsTaxInclusive = 0;
            int intPurchaseIsTaxInclusive = 0;
            int intIndex;

            if (!IsNumericID(strOwnerID))
            {
                return -1;
            }

            try
            {
                /*
                假設互有一真and一判斷真，則一定有含稅
                EnabledSalesTax and EnabledSalesTaxedPrice and IsSalesPriceTaxInclusive
                销售价 销售单价(表格) 含税

                EnabledPurchaseTax and IsPurchasePriceTaxInclusive
                */
                if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.EnabledSalesTaxedPrice && gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    // Sales documents count as tax-inclusive only when all three sales flags are
                    // true. For example, EnabledSalesTax and IsSalesPriceTaxInclusive true with
                    // EnabledSalesTaxedPrice false gives 0.
                    intSalesIsTaxInclusive = 1;
                }

                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    intPurchaseIsTaxInclusive = 1;
                }

                //更新分真銷售類及採購類更新
                for (intIndex = 1; intIndex <= 5; intIndex++)
                {
                    string strTableName;

                    // Tables sq, so and sb take the sales value, while po and pi take the purchase
                    // value; the default branch cannot be reached with indexes 1 to 5.
                    switch (intIndex)
                    {
                        case 1: //銷售報價單
                            strTableName = "sq";
                            intIsTaxInclusive = intSalesIsTaxInclusive;
                            break;
                        case 2: //銷售客訂單
                            strTableName = "so";
                            intIsTaxInclusive = intSalesIsTaxInclusive;
                            break;
                        case 3: //銷售交貨/退貨單
                            strTableName = "sb";
                            intIsTaxInclusive = intSalesIsTaxInclusive;
                            break;
                        case 4: //採購要貨/退貨單
                            strTableName = "po";
                            intIsTaxInclusive = intPurchaseIsTaxInclusive;
                            break;
                        case 5: //採購收貨/退貨單
                            strTableName = "pi";
                            intIsTaxInclusive = intPurchaseIsTaxInclusive;
                            break;
                        default:
                            return 1;
                    }

                    // A negative is_tax_inclusive marks a row whose setting was never decided. The
                    // existence check skips tables with no such rows for this owner, and the
                    // update overwrites only those rows.
                    if (MysqlClass.ExistedData("select owner_id  from " + strTableName + " where owner_id=" + strOwnerID + " and is_tax_inclusive<0 limit 0,1", false))
                    {
                        intRtn = MysqlClass.ExecuteSQL("update " + strTableName + " set is_tax_inclusive=" + intIsTaxInclusive.ToString() + " where owner_id=" + strOwnerID + " and is_tax_inclusive<0 ", trans, false);
                        if (intRtn < 0)
                        {
                            return -1;
                        }
                    }
                }
                intRtn = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intRtn;
        }


        /// <summary>
        /// Accepts only non-empty strings of ASCII digits 0 to 9; for example "42" passes, while
        /// "-5", "4 2" and "" fail.
        /// </summary>
        private static bool IsNumericID(string strID)
        {
            if (string.IsNullOrEmpty(strID))
            {
                return false;
            }

            foreach (char ch in strID)
            {
                if (ch < '0' || ch > '9')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
