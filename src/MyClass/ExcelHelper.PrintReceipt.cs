/*
 * Fills the receipt Excel template with one sales or sales-return bill and then prints it,
 * previews it or exports it. A copy of the template is opened and its two-row detail block is
 * copied once for each stock line of the bill. Placeholders in each copy are replaced from the
 * stock_io query, and the leftover template block is deleted. Owner, bill header and customer
 * placeholders are then replaced across the sheet, and the workbook is saved before the chosen
 * output step runs. MySQL readers are closed one after another because they share
 * MysqlClass.Connection. The Excel process is only shut down here when the workbook is neither
 * previewed nor exported.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;
using VbConstants = Microsoft.VisualBasic.Constants;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// print excel
        /// </summary> 
        /// <param name="strBillID">the so bill id</param> 
        /// <param name="intPrintType">
        /// 1:print document
        /// 2:print preview
        /// 3:keep document
        /// </param> 
        /// <param name="blnIsReturn">is printing return bill</param> 
        /// <param name="strSaveFilePath">file path for saving</param>  
        public static bool PrintReceipt(string strBillID, int intPrintType, bool blnIsReturn, string strSaveFilePath = null)
        {
            // Excel COM objects are kept outside the try so the finally block can release them
            // after a failure at any step.
            Excel.Application objApp = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            // Type.Missing is passed wherever a COM method's optional argument should take Excel's
            // default.
            object missingValue = Type.Missing;   //default missing para
            // A single reader variable is reused for three queries, and each must be closed before
            // the next ExecuteReader runs on the same connection.
            MySql.Data.MySqlClient.MySqlDataReader dtrSql = null;
            MySql.Data.MySqlClient.MySqlCommand cmdSql;
            int i;
            // One-based line counter written into the serial-number placeholder; after the loop it
            // also holds the number of detail lines shown in the total-number field.
            int intSnNo = 0;     //sn number
            // Starts as the last used row, then becomes the top row of the two-row detail
            // template, and moves down by two for each line written.
            int intStartDisRowForHeader;  //the start row number for displaying dataset of product part
            // Last used column of the sheet; placeholder scanning runs from column 1 up to this
            // column.
            int intStartDisColForHeader;  //the start col number for displaying dataset in excel
            int j;
            string strColLetter;
            string strFieldVal;
            // Set once at least one detail line has been written, which tells the code to delete
            // the leftover template block.
            bool blnIsDisplayRange = false; //if diplay any data on range
            string newFile = null;
            // Only used for return bills, where it is replaced by the configured title row before
            // use.
            int intTitleRowNo = 3;
            string strTmp = "";
            string strCustomerID = null;
            string strQty, strAmount;
            string tmpQtyForBigUnit = "";
            string tmpConversationRate = "";
            decimal dblTotalQty, dblConversationRate;
            string tmpSmallUnitName, tmpBigUnitName;
            int tmpUnitIntPart;
            // Stays false unless every step in the try completes, so an early return or a caught
            // exception makes the method report failure.
            bool blnSuccess = false;

            try
            {
                //copy template file          
                if (intPrintType == gConst.PRINT_TYPE_EXPORT)
                {
                    // In export mode the caller's path is filled in place, so the saved result
                    // lands directly where the user asked.
                    newFile = strSaveFilePath;
                }
                else
                {
                    // Other modes work on a fresh copy of receipt.xlsx, so the template itself is
                    // never changed.
                    newFile = GetNewTempalteFile("receipt.xlsx");
                }
                // A null path stops the method before Excel starts, so the finally block finds
                // nothing to release.
                if (newFile == null)
                {
                    return false;
                }

                // Excel stays hidden at this point; it is only made visible later for preview or
                // export.
                objApp = new Excel.Application();
                objWorkBook = objApp.Workbooks.Open(newFile);
                objWorkSheet = objWorkBook.Sheets[1];

                intSnNo = 0;
                // UsedRange can start below row 1, so the last row is its first row plus its row
                // count minus one. For example, a range starting at row 2 with 20 rows ends at row
                // 21.
                intStartDisRowForHeader = objWorkSheet.UsedRange.Row - 1 + objWorkSheet.UsedRange.Rows.Count;   //find the last used row
                intStartDisColForHeader = objWorkSheet.UsedRange.Column - 1 + objWorkSheet.UsedRange.Columns.Count;  ////find the last used col

                // The goods-name placeholder is passed to locate the detail area, and the returned
                // row is taken as the top of the two-row detail template.
                intStartDisRowForHeader = GetStartRowNoOfDataGrid(objWorkSheet, intStartDisRowForHeader, intStartDisColForHeader, FIELD_GOODS_NAME);

                //insert dataset from datagrid
                MysqlClass.CloseCnn();
                // Quantity, price and amount are rounded in SQL to the system's decimal places and
                // made absolute, so the sign for returns is added later in code. Only sales and
                // sales-return stock lines of the current owner are read, ordered by row_id so
                // serial numbers follow entry order.
                cmdSql = new MySql.Data.MySqlClient.MySqlCommand("select stock_io.*, " +
                    "ROUND(abs(stock_io.qty)," + gVar.SysPara.QtyDP + ") as qty_abs, " +
                    " ROUND(abs(stock_io.price_after_discount)," + gVar.SysPara.PriceDP + ") as price_after_discount_new, " +
                    " ROUND(abs(stock_io.amount)," + gVar.SysPara.AmountDP + ") as amount_new, " +
                    " unit.unit_name, " +
                    " goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.barcode,goods.spec,goods_category.category_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, warehouse.warehouse_name,goods_initial.location, goods.unit_conversion_rate,goods.enabled_double_units,tbl_big_unit.unit_name as big_unit_name " +
                    " from goods inner join stock_io on goods.goods_id=stock_io.goods_id " +
                    " left join unit on unit.unit_id=stock_io.unit_id " +
                    " left join unit as tbl_big_unit on tbl_big_unit.unit_id=goods.big_unit_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " left join goods_category on goods_category.category_id=goods.category_id " +
                    " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id" +
                    " left join goods_initial on goods_initial.goods_id=stock_io.goods_id and goods_initial.warehouse_id=stock_io.warehouse_id " +
                    " where stock_io.voucher_id=@bill_id and (stock_io.voucher_type_id=" + gConst.DOC_TYPE_SB + " or stock_io.voucher_type_id=" + gConst.DOC_TYPE_SR + ") and stock_io.owner_id=@owner_id" +
                    " order by stock_io.row_id asc ", MysqlClass.Connection);
                // The bill id and owner id are passed as parameters; only the decimal places and
                // voucher types are built into the SQL text.
                cmdSql.Parameters.AddWithValue("@bill_id", strBillID);
                cmdSql.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dtrSql = cmdSql.ExecuteReader();
                blnIsDisplayRange = false;
                // Each stock line produces one filled two-row block.
                while (dtrSql.Read())
                {
                    intSnNo++;

                    // The two template rows are copied and inserted at their own position. The
                    // copy takes the current rows, and the untouched template pair is pushed down
                    // two rows, ready to be copied again for the next line.
                    objWorkSheet.Range["A" + intStartDisRowForHeader + ":A" + (intStartDisRowForHeader + 1)].EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, objWorkSheet.Range["A" + intStartDisRowForHeader + ":A" + (intStartDisRowForHeader + 1)].EntireRow.Copy(missingValue));

                    if (blnIsDisplayRange == false)
                    {
                        blnIsDisplayRange = true;
                    }

                    // Both rows of the block are scanned, because a line's placeholders may be
                    // spread over two rows.
                    for (i = intStartDisRowForHeader; i <= intStartDisRowForHeader + 1; i++)
                    {
                        for (j = 1; j <= intStartDisColForHeader; j++)  //from 1st col to the last one
                        {
                            strColLetter = NumberToExcelColLetter(j);

                            // Hidden columns are skipped, so any placeholders in them stay as they
                            // are.
                            if (objWorkSheet.Range[strColLetter + ":" + strColLetter, missingValue].EntireColumn.Hidden == false)
                            {
                                // Value2 is null for empty cells, and calling ToString on it would
                                // throw.
                                if (objWorkSheet.Cells[i, j].Value2 != null)
                                {
                                    strFieldVal = objWorkSheet.Cells[i, j].Value2.ToString().Trim();
                                }
                                else
                                {
                                    strFieldVal = null;
                                }

                                // Only non-empty cells are rewritten; blank cells are left
                                // untouched so their formatting and formulas are kept.
                                if (strFieldVal != null && strFieldVal.Length > 0)
                                {
                                    // These first checks use Contains, so a marker can sit inside
                                    // other text in the cell, such as a label followed by the
                                    // serial number.
                                    if (strFieldVal.Contains(FIELD_SN))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_SN, intSnNo.ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_GOODS_CODE))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_GOODS_CODE, dtrSql["goods_code"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_BARCODE))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_BARCODE, dtrSql["barcode"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_BRAND))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_BRAND, dtrSql["brand_name"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_GOODS_NAME))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_GOODS_NAME, dtrSql["goods_name"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_MODEL))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_MODEL, dtrSql["model"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_SPEC))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_SPEC, dtrSql["spec"].ToString());
                                    }
                                    if (strFieldVal.Contains(FIELD_CATEGORY))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_CATEGORY, dtrSql["category_name"].ToString());
                                    }
                                    // From here on a replacement only happens when the cell text
                                    // equals the placeholder exactly, so a marker mixed with other
                                    // text is left as written.
                                    if (strFieldVal.Equals(FIELD_WAREHOUSE))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_WAREHOUSE, dtrSql["warehouse_name"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UNIT))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UNIT, dtrSql["unit_name"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_QTY))
                                    {
                                        // For a return bill the absolute quantity gets a minus
                                        // sign. A stored -5 becomes qty_abs 5, shown as "-5" on a
                                        // return and "5" on a sale.
                                        strQty = dtrSql["qty_abs"].ToString();
                                        if (blnIsReturn)
                                        {
                                            strQty = "-" + strQty;
                                        }
                                        strFieldVal = strFieldVal.Replace(FIELD_QTY, strQty);
                                    }

                                    if (strFieldVal.Equals(FIELD_UNIT_PRICE))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UNIT_PRICE, dtrSql["price_after_discount_new"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_AMOUNT))
                                    {
                                        // The amount follows the same sign rule as the quantity,
                                        // using the rounded absolute amount_new.
                                        strAmount = dtrSql["amount_new"].ToString();
                                        if (blnIsReturn)
                                        {
                                            strAmount = "-" + strAmount;
                                        }
                                        strFieldVal = strFieldVal.Replace(FIELD_AMOUNT, strAmount);
                                    }
                                    if (strFieldVal.Equals(FIELD_QTY_FOR_BIG_UNIT))
                                    {
                                        // Reset for every cell so a value from an earlier line
                                        // never carries over; the placeholder is cleared to empty
                                        // when the conditions below fail.
                                        tmpQtyForBigUnit = "";
                                        // Split quantities are only shown when the line was
                                        // entered in the small unit and the goods has double units
                                        // enabled. int.Parse throws if either column is empty, and
                                        // the catch block then ends the whole print.
                                        if (int.Parse(dtrSql["is_small_unit"].ToString()) == 1 && int.Parse(dtrSql["enabled_double_units"].ToString()) == 1)
                                        {
                                            // The small-unit quantity is made absolute, so this
                                            // field shows no minus sign even on return bills.
                                            dblTotalQty = Math.Abs(Math.Round(decimal.Parse(dtrSql["qty_small_unit"].ToString()), gVar.SysPara.QtyDP));
                                            dblConversationRate = Math.Round(decimal.Parse(dtrSql["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                            tmpSmallUnitName = dtrSql["unit_name"].ToString();
                                            tmpBigUnitName = dtrSql["big_unit_name"].ToString();
                                            // A zero rate is skipped so the division and modulo
                                            // below cannot throw; the field is then left empty.
                                            if (dblConversationRate != 0)
                                            {
                                                // The cast truncates toward zero to give whole big
                                                // units. For example, 25 small units at a rate of 12
                                                // gives 2.
                                                tmpUnitIntPart = (int)(dblTotalQty / dblConversationRate);
                                                tmpQtyForBigUnit = tmpUnitIntPart.ToString() + tmpBigUnitName;
                                                // The remainder is appended in small units only when
                                                // it is non-zero. 25 at rate 12 gives "2" plus the
                                                // big unit name, then "1" plus the small unit name;
                                                // 24 gives only "2" plus the big unit name.
                                                if (dblTotalQty % dblConversationRate != 0)
                                                {
                                                    tmpQtyForBigUnit += Math.Round((dblTotalQty % dblConversationRate), gVar.SysPara.QtyDP) + tmpSmallUnitName;
                                                }
                                            }
                                        }
                                        strFieldVal = strFieldVal.Replace(FIELD_QTY_FOR_BIG_UNIT, tmpQtyForBigUnit);
                                    }
                                    if (strFieldVal.Equals(FIELD_CONVERSION_RATE))
                                    {
                                        tmpConversationRate = "";
                                        // The rate text only needs the double-units flag and
                                        // ignores which unit the line was entered in. With a rate
                                        // of 12 it reads "1", the big unit name, "=12" and the
                                        // small unit name.
                                        if (int.Parse(dtrSql["enabled_double_units"].ToString()) == 1)
                                        {
                                            dblConversationRate = Math.Round(decimal.Parse(dtrSql["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                            tmpSmallUnitName = dtrSql["unit_name"].ToString();
                                            tmpBigUnitName = dtrSql["big_unit_name"].ToString();
                                            tmpConversationRate = "1" + tmpBigUnitName + "=" + dblConversationRate + tmpSmallUnitName;
                                        }
                                        strFieldVal = strFieldVal.Replace(FIELD_CONVERSION_RATE, tmpConversationRate);
                                    }
                                    if (strFieldVal.Equals(FIELD_REMARK))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_REMARK, dtrSql["remark"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UDF1))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UDF1, dtrSql["goods_udf1"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UDF2))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UDF2, dtrSql["goods_udf2"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UDF3))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UDF3, dtrSql["goods_udf3"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UDF4))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UDF4, dtrSql["goods_udf4"].ToString());
                                    }
                                    if (strFieldVal.Equals(FIELD_UDF5))
                                    {
                                        strFieldVal = strFieldVal.Replace(FIELD_UDF5, dtrSql["goods_udf5"].ToString());
                                    }

                                    // The replaced text is written back even if no placeholder
                                    // matched, which leaves the cell's text unchanged apart from
                                    // trimming.
                                    objWorkSheet.Cells[i, j].Value2 = strFieldVal;
                                }
                            }
                        }
                    }

                    // Moves to the template pair, which now sits two rows below the block just
                    // filled.
                    intStartDisRowForHeader = intStartDisRowForHeader + 2;
                }
                // The detail reader must be closed before the owner query can open its own reader
                // on the shared connection.
                if (dtrSql != null)
                {
                    if (!dtrSql.IsClosed)
                    {
                        dtrSql.Close();
                    }
                    dtrSql = null;
                }
                // If lines were written, the template pair is now at this row. Deleting the same
                // row twice removes both rows, because the first delete shifts the second one up.
                // With no lines, the template rows and their placeholders stay on the sheet.
                if (blnIsDisplayRange)   //remove last row
                {
                    objWorkSheet.Rows[intStartDisRowForHeader, missingValue].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                    objWorkSheet.Rows[intStartDisRowForHeader, missingValue].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                //replace owner info
                cmdSql = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                // Owner details fill the company placeholders anywhere on the sheet; with no owner
                // row those placeholders stay as they are.
                cmdSql.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dtrSql = cmdSql.ExecuteReader();
                // RepalceAllStrOnExcel runs over the whole sheet, so these fields can appear in
                // any header or footer cell.
                if (dtrSql.Read())
                {
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_COMPANY_NAME, dtrSql["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_COMPANY_ADDRESS, dtrSql["address"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_COMPANY_MOBILE, dtrSql["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_COMPANY_TEL, dtrSql["tel"].ToString(), false);
                }
                // Closed before the bill header query opens the next reader.
                if (dtrSql != null)
                {
                    if (!dtrSql.IsClosed)
                    {
                        dtrSql.Close();
                    }
                    dtrSql = null;
                }

                //replace customer info
                cmdSql = new MySql.Data.MySqlClient.MySqlCommand("select sb.*,customer_supplier.cs_name as customer_name," +
                    "user.fullname as salesman,settlement_account.account_name, " +
                    "DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new , " +
                    "ROUND(sb.total_qty," + gVar.SysPara.QtyDP + ") as total_qty_new, " +
                    "ROUND(sb.total_amount," + gVar.SysPara.AmountDP + ") as total_amount_new, " +
                    "ROUND(sb.total_amount_after_discount," + gVar.SysPara.AmountDP + ") as total_amount_after_discount_new, " +
                    " ROUND(sb.this_collection," + gVar.SysPara.AmountDP + ") as this_collection_new, " +
                    " ROUND(total_amount_after_discount-this_collection," + gVar.SysPara.AmountDP + ") as this_debt, " +
                    " table_created_by.fullname as name_created_by, customer_supplier_addr.address as addr_new, customer_supplier_addr.contact as contact_new, customer_supplier_addr.mobile as mobile_new, customer_supplier_addr.tel as tel_new " +
                    " from sb " +
                    " left join customer_supplier on customer_supplier.row_id=sb.customer_id " +
                    " left join user on user.user_id=sb.sales_id" +
                    " left join user as table_created_by on table_created_by.user_id=sb.created_by " +
                    " left join customer_supplier_addr on customer_supplier_addr.address_id=sb.customer_address_id " +
                    " left join settlement_account on settlement_account.account_id=sb.settlement_account_id " +
                    " where sb.sbid=@bill_id", MysqlClass.Connection);
                // The header query is filtered by bill id only. It also works out this bill's debt
                // as the total after discount minus this collection, rounded to the amount decimal
                // places.
                cmdSql.Parameters.AddWithValue("@bill_id", strBillID);
                dtrSql = cmdSql.ExecuteReader();
                // When no bill header row exists, all header placeholders stay and the customer id
                // remains null.
                if (dtrSql.Read())
                {
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CUSTOMER_NAME, dtrSql["customer_name"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CUSTOMER_ADDRESS, dtrSql["addr_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CUSTOMER_CONTACT, dtrSql["contact_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CUSTOMER_MOBILE, dtrSql["mobile_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CUSTOMER_TEL, dtrSql["tel_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_VOUCHER_NO, dtrSql["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_VOUCHER_DATE, dtrSql["voucher_date_new"].ToString(), false);
                    // The transaction time is the moment of printing, not a value stored on the
                    // bill.
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_TRANSACTION_TIME, gFun.FormatDateTime(System.DateTime.Now), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_SALESMAN, dtrSql["salesman"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_TOTAL_QTY, dtrSql["total_qty_new"].ToString(), false);
                    // The total number of lines is the count of detail rows written, not a value
                    // read from the bill.
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_TOTAL_NUMBER, intSnNo.ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_TOTAL_AMOUNT, dtrSql["total_amount_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_TOTAL_AMOUNT_DIS, dtrSql["total_amount_after_discount_new"].ToString(), false);

                    // The rounded total after discount is parsed back to decimal so it can be
                    // turned into words.
                    decimal dblTotalAmountAfterDiscount = Math.Round(decimal.Parse(dtrSql["total_amount_after_discount_new"].ToString()), gVar.SysPara.AmountDP);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_AMOUNT_IN_WORDS, gFun.AmountInWords(dblTotalAmountAfterDiscount), false);

                    RepalceAllStrOnExcel(objWorkSheet, FIELD_THIS_COLLECTION, dtrSql["this_collection_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_SETTLEMENT_ACCOUNT, dtrSql["account_name"].ToString(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_THIS_DEBT, dtrSql["this_debt"].ToString(), false);

                    // The customer id is kept because the total-due lookup can only run after this
                    // reader is closed.
                    strCustomerID = dtrSql["customer_id"].ToString();

                    RepalceAllStrOnExcel(objWorkSheet, FIELD_CREATED_BY, dtrSql["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(objWorkSheet, FIELD_DESC, dtrSql["description"].ToString().Trim(), false);
                }

                // Cleanup
                if (dtrSql != null)
                {
                    if (!dtrSql.IsClosed)
                    {
                        dtrSql.Close();
                    }
                    dtrSql = null;
                }
                // The customer's total due is filled after the header reader is closed, using the
                // id from the bill row, or null when no bill row was read.
                RepalceAllStrOnExcel(objWorkSheet, FIELD_TOTAL_DEBT, CustomerClass.GetTotalDue(strCustomerID, null, null), false);

                //notice for return bill
                if (blnIsReturn)
                {
                    // The title row number comes from the local settings in section "sb"; -1 means
                    // no title row is configured and the title is left unchanged.
                    intTitleRowNo = gVar.giniLocal.ReadInt("print_template_title_row_no", "sb", -1);
                    if (intTitleRowNo != -1)
                    {
                        // The title is only replaced when column A of that row has text and column
                        // 11 is empty.
                        if (objWorkSheet.Cells[intTitleRowNo, 1].Value2 != null && objWorkSheet.Cells[intTitleRowNo, 11].Value2 == null)
                        {
                            // The return-bill title text comes from the language resources by its
                            // id.
                            objWorkSheet.Cells[intTitleRowNo, 1].Value2 = gFun.ReadTextFromLanguage("20416");
                        }
                    }
                }

                //save
                objWorkBook.Save();

                //print
                switch (intPrintType)
                {
                    // Preview makes Excel visible and opens its built-in print preview dialog; the
                    // finally block then leaves Excel running for the user.
                    case gConst.PRINT_TYPE_PREVIEW:
                        objApp.Visible = true;
                        objApp.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(missingValue, missingValue,
                                    missingValue, missingValue, missingValue, missingValue, missingValue, missingValue,
                                    missingValue, missingValue, missingValue, missingValue, missingValue, missingValue,
                                    missingValue, missingValue, missingValue, missingValue, missingValue, missingValue,
                                    missingValue, missingValue, missingValue, missingValue, missingValue, missingValue,
                                    missingValue, missingValue, missingValue, missingValue);
                        break;
                    // Printing uses the printer named in the local settings for section "sb", or
                    // Excel's default printer when that name is empty.
                    case gConst.PRINT_TYPE_PRINT:
                        strTmp = gVar.giniLocal.ReadString("active_printer", "sb", "");
                        if (strTmp.Length > 0)
                        {
                            objWorkBook.PrintOut(missingValue, missingValue, missingValue, missingValue, strTmp, missingValue, missingValue, missingValue);
                        }
                        else
                        {
                            objWorkBook.PrintOut(missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue);
                        }

                        break;
                    // Export only shows Excel with the saved file, and the process is left open
                    // like in preview.
                    case gConst.PRINT_TYPE_EXPORT:
                        objApp.Visible = true;
                        break;
                    // Any other print type stops after saving, and Excel is then shut down in the
                    // finally block.
                    default:
                        break;
                }
                // Only reached when every step above finished without an exception.
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, and the method returns false.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleanup               
                if (dtrSql != null)
                {
                    if (!dtrSql.IsClosed)
                    {
                        dtrSql.Close();
                    }
                    dtrSql = null;
                }
                // Excel is only released and ended when it was not left open for the user, which
                // means preview and export keep their visible window.
                if (intPrintType != gConst.PRINT_TYPE_EXPORT && intPrintType != gConst.PRINT_TYPE_PREVIEW)
                {
                    if (objWorkSheet != null)
                    {
                        // The worksheet's COM reference is released before the process is ended.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(objWorkSheet)) System.Runtime.InteropServices.Marshal.ReleaseComObject(objWorkSheet);
                        objWorkSheet = null;
                    }
                    if (objApp != null)
                    {
                        // The Excel instance started by this method is handed to KillProcess.
                        KillProcess(objApp);
                    }
                }
            }

            // False after a caught error or when no file path was available.
            return blnSuccess;
        }
    }
}
