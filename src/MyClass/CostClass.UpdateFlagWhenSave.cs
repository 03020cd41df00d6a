/*
 * Works out which goods a saved document touches and marks their stock rows so their cost is
 * recalculated. UpdateFlagWhenSave picks one of three collectors by operation type.
 * GetAllGoodsIDForAdd is used for new documents, GetAllGoodsIDDateChanged when an edit moved the
 * date or currency, and GetAllGoodsIDEdit otherwise, which compares the grid lines with the
 * original lines. The collected IDs become one parenthesised list for SQL IN clauses. That list
 * goes with the voucher date to UpdateFlagAfterDateWhenSave inside the caller's transaction. Each
 * collector catches its own exceptions, shows the message and returns what it had gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    partial class CostClass
    {
        //获得进货单的所有商品ID
        #region 应该的商品ID
        public static List<string> GetAllGoodsIDForAdd(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // Lines without a GoodsID are skipped and every other line is listed, so a goods on
            // two lines appears twice. An exception shows a message and returns the IDs gathered
            // before it.
            int i;
            List<string> lstGoodsID = new List<string>();
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        lstGoodsID.Add(mcolGoodsChose[i].GoodsID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return lstGoodsID;
        }
        /// <summary>
        /// Collects the goods whose cost basis changed in an edit. These are removed lines that
        /// were already saved (DetailID set), newly added lines, and kept lines whose quantity,
        /// unit, taxed price or freight price differ from the original. A goods can appear more
        /// than once.
        /// </summary>
        public static List<string> GetAllGoodsIDEdit(int intVoucherTypeID,ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            ObservableCollection<GoodsChoseClass> mcolGoodsRemove, ObservableCollection<GoodsChoseClass> mcolGoodsOriginal)
        {
            int i,intGoodsID,j;
            bool blnFreightFlag = false, blnTaxFlag = false;
            List<string> lstGoodsID = new List<string>();
            try
            {
                for (i = 0; i < mcolGoodsRemove.Count; i++)
                {
                    if (mcolGoodsRemove[i].GoodsID != null && mcolGoodsRemove[i].DetailID != null)
                    {
                        lstGoodsID.Add(mcolGoodsRemove[i].GoodsID);
                    }
                }
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // GoodsID must parse as an integer. A non-numeric ID throws, the catch
                        // shows the message, and the list gathered so far is returned without the
                        // remaining lines.
                        intGoodsID = int.Parse(mcolGoodsChose[i].GoodsID);
                        // A new line has no original to compare with, so it is listed without any
                        // check.
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            lstGoodsID.Add(mcolGoodsChose[i].GoodsID);
                        }
                        else
                        {
                            // Originals are matched by goods ID, not by line. When a goods sits on
                            // two original lines, each is checked in turn; the break stops the
                            // scan at the first difference, so a chosen line adds its goods at
                            // most once.
                            for (j = 0; j < mcolGoodsOriginal.Count; j++)
                            {
                                if (intGoodsID == int.Parse(mcolGoodsOriginal[j].GoodsID))
                                {
                                    // Freight is compared only when shipping costs are part of
                                    // purchasing. The flag is not reset between lines, so once a
                                    // freight change is found every later matching line is listed
                                    // too.
                                    if (gVar.SysPara.EnabledShippingInPurchasing)
                                    {
                                        // A null new freight price counts as unchanged, while an
                                        // empty original counts as changed once the new one is
                                        // set. Prices are compared as decimals, so "5" and "5.00"
                                        // are equal.
                                        if (mcolGoodsChose[i].UnitPriceFreight != null
                                             && (string.IsNullOrEmpty(mcolGoodsOriginal[j].UnitPriceFreight)
                                                 || decimal.Parse(mcolGoodsChose[i].UnitPriceFreight) != decimal.Parse(mcolGoodsOriginal[j].UnitPriceFreight)))
                                        {
                                            blnFreightFlag = true;
                                        }
                                    }
                                    else
                                    {
                                        blnFreightFlag = false;
                                    }
                                    // The taxed price only counts for the two voucher types tested
                                    // here; for any other type blnTaxFlag is cleared. Unlike the
                                    // freight flag, it is set afresh for every matching original.
                                    if (intVoucherTypeID == VOUCHER_PURCHASE_INVOICE || intVoucherTypeID == VOUCHER_PURCHASE_RETURN)
                                    {
                                        if (mcolGoodsChose[i].TaxedPrice != null
                                            && (string.IsNullOrEmpty(mcolGoodsOriginal[j].TaxedPrice)
                                                || decimal.Parse(mcolGoodsChose[i].TaxedPrice) != decimal.Parse(mcolGoodsOriginal[j].TaxedPrice)))
                                        {
                                            blnTaxFlag = true;
                                        }
                                        else
                                        {
                                            blnTaxFlag = false;
                                        }
                                    }
                                    else
                                    {
                                        blnTaxFlag = false;
                                    }
                                    // QTY and UnitID are parsed on every match, so a null or
                                    // non-numeric value throws into the catch. Example: original
                                    // QTY 10 and unit 2, new QTY 10.0 and unit 3. The quantities
                                    // are equal but the unit differs, so the goods is listed.
                                    if ((decimal.Parse(mcolGoodsChose[i].QTY) != decimal.Parse(mcolGoodsOriginal[j].QTY))//qty change
                                        || (int.Parse(mcolGoodsChose[i].UnitID) != int.Parse(mcolGoodsOriginal[j].UnitID))//unit change
                                        || blnTaxFlag
                                        || blnFreightFlag)
                                    {
                                        lstGoodsID.Add(mcolGoodsChose[i].GoodsID);
                                        break;
                                    }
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
            return lstGoodsID;
        }

        //只有日期改变的单据选择修改是所影响的商品
        public static List<string> GetAllGoodsIDDateChanged(ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            ObservableCollection<GoodsChoseClass> mcolGoodsRemove)
        {
            int i;
            List<string> lstGoodsID = new List<string>();

            try
            {
                // Saved lines that were removed are listed as well, since their stock rows leave
                // the sequence too.
                for (i = 0; i < mcolGoodsRemove.Count; i++)
                {
                    if (mcolGoodsRemove[i].GoodsID != null && mcolGoodsRemove[i].DetailID != null)
                    {
                        lstGoodsID.Add(mcolGoodsRemove[i].GoodsID);
                    }
                }
                // Every remaining line with a GoodsID is listed, changed or not, because the whole
                // document moves to the new date or currency.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        lstGoodsID.Add(mcolGoodsChose[i].GoodsID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return lstGoodsID;
        }
        #endregion

        #region Common function
        /// <summary>
        /// Flags the affected goods after a document is saved. New and copied documents take all
        /// their lines; edits take only the changed lines, or every line when the date or currency
        /// changed. Other operation types do nothing and return true.
        /// </summary>
        public static bool UpdateFlagWhenSave(MySqlTransaction trans, int intVoucherTypeID, string strVoucherID,
            string strVoucherDate, string strOldDate, int intOPType, ObservableCollection<GoodsChoseClass> mcolGoodsChose,
            ObservableCollection<GoodsChoseClass> mcolGoodsRemove, ObservableCollection<GoodsChoseClass> mcolGoodsOriginal, int intOldCurrencyID = -1, int intNewCurrencyID = -1)
        {
            bool blnRet = true;
            bool blnUpdateOtherVoucherFlag = true;
            string strAllGoodsIDs = "";
            string strSQL;
            List<string> lstAllGoodsID = null;

            try
            {
                switch (intOPType)
                {
                    // Both add operations take every line, since none of them was stored before.
                    case gConst.OP_TYPE_ADD:
                    case gConst.OP_TYPE_ADD_FROM_ORDER:
                        lstAllGoodsID = GetAllGoodsIDForAdd(mcolGoodsChose);
                        break;
                    case gConst.OP_TYPE_EDIT:
                        // The dates are compared as strings, so the same date written differently
                        // counts as a change. Both currency IDs default to -1, so a caller that
                        // omits them never triggers a currency change.
                        if (strOldDate != strVoucherDate || intOldCurrencyID != intNewCurrencyID)
                        {
                            // Recalculation must start from the earlier of the old and new date,
                            // or the rows between them keep stale costs.
                            if (gFun.StrToDateTime(strOldDate) < gFun.StrToDateTime(strVoucherDate))
                            {
                                strVoucherDate = strOldDate;
                            }
                            // strVoucherDate now holds the earlier of the two dates and is what
                            // UpdateFlagAfterDateWhenSave receives below.
                            lstAllGoodsID = GetAllGoodsIDDateChanged(mcolGoodsChose, mcolGoodsRemove);
                        }
                        else
                        {
                            lstAllGoodsID = GetAllGoodsIDEdit(intVoucherTypeID, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal);
                        }
                        break;
                    // Any other operation, delete included, returns true without flagging
                    // anything.
                    default:
                        return true;
                }
                // An empty list means no goods changed, so there is nothing to flag and the save
                // counts as successful.
                if (lstAllGoodsID == null || lstAllGoodsID.Count <= 0)
                {
                    return true;
                }
                // Each ID goes through NumericID and duplicates are kept. For the IDs 12, 7, 12
                // the result is (12,7,12), ready for "goods_id in".
                for (int i = 0; i < lstAllGoodsID.Count; i++)
                {
                    if (i > 0)
                    {
                        strAllGoodsIDs += ",";
                    }
                    strAllGoodsIDs += NumericID(lstAllGoodsID[i]);
                }
                strAllGoodsIDs = "(" + strAllGoodsIDs + ")";
                // A price adjustment document with later movements of the same goods clears its
                // own flags instead of leaving them set. Its later rows are then flagged through
                // UpdateFlagAfterDateWhenSave.
                if (intVoucherTypeID == VOUCHER_PRICE_ADJUST)
                {
                    // Looks for one stock row of these goods, dated on or after the document date,
                    // that passes the voucher filter below. The clause limit 0,1 keeps the check
                    // to a single row.
                    strSQL = "select row_id from stock_io where goods_id in " + strAllGoodsIDs
                             + " and voucher_date >=" + gFun.SngQuote(strVoucherDate);
                    if (strVoucherID != null)
                    {
                        // A row passes only when both its voucher type and its voucher ID differ.
                        // Without a strVoucherID, every row of the goods from that date counts.
                        strSQL += " and (voucher_type_id!=" + VOUCHER_PRICE_ADJUST.ToString() + " and voucher_id!=" + NumericID(strVoucherID) + ")";
                    }
                    strSQL += " limit 0,1";
                    if (MysqlClass.ExistedData(strSQL, false))
                    {
                        blnUpdateOtherVoucherFlag = false;
                        if (intOPType != gConst.OP_TYPE_DELETE)
                        {
                            strSQL = "update stock_io set need_update_purchase_avg_cost = 0,"
                                       + "need_update_cost_after_now = 0, is_new = 0 where owner_id=" + gVar.gstrOwnerID
                                       + " and voucher_type_id=" + VOUCHER_PRICE_ADJUST.ToString() + " and "
                                       + "voucher_id=" + NumericID(strVoucherID);
                            // A negative result from ExecuteSQL is treated as failure and returns
                            // false at once; rolling back is left to the caller that owns trans.
                            if (MysqlClass.ExecuteSQL(strSQL, trans, false) < 0)
                            {
                                return false;
                            }
                            blnUpdateOtherVoucherFlag = true;
                        }
                    }
                }
                if (blnUpdateOtherVoucherFlag)
                {
                    // When no later rows were found, or this is a plain document type, this is the
                    // only flagging step. Its result becomes the method's result.
                    blnRet = UpdateFlagAfterDateWhenSave(trans, strAllGoodsIDs, strVoucherDate, intVoucherTypeID, strVoucherID);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed date conversion or parse, makes the save
                // report failure after the message is shown.
                blnRet = false;
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }
        #endregion
    }
}
