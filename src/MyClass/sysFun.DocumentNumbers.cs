/*
 * Static helpers on the sysFun partial class for a WPF desktop client backed by MySQL, sharing
 * state through gVar static fields. They cover a shared pointer-following tooltip for copy
 * feedback, binding combo boxes to query results, an in-memory warehouse list, INI file setup, and
 * building new document numbers from per-owner prefix settings plus a yearly voucher_no sequence.
 * They also check trial-edition limits against counts stored on the owner row, test whether
 * reference records are still referenced, scroll a grid to a row and load company details.
 * InitSmallTooltip must run before ShowTooltip, LoadWarehouseFromDB before GetWarehouseID, and
 * gVar.gstrOwnerID must be set before any query. Most methods catch every exception, show its
 * message in a message box and return a default value instead of rethrowing.
 */
using System;
using System.Linq;
using System.Windows;
using MySql.Data.MySqlClient;
using System.Windows.Controls;
using System.Data;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Controls.Primitives;
using NPOI.SS.UserModel;
using System.Drawing.Drawing2D;
using System.Web.Script.Serialization;
using MaterialDesignThemes.Wpf;
using System.Management;
using static seltalor.MyClass.sysFun;

using System.Security.Cryptography;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        /// <summary>
        /// Shows strMsg as a floating hint near the pointer through the one shared tooltip, so each
        /// call replaces the previous message instead of stacking another hint.
        /// </summary>
        public static void ShowTooltip(string strMsg)
        {
            try
            {
                // Closing before reassigning makes the tooltip reopen at the current mouse point,
                // since the placement is MousePoint.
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
        /// An empty string neither changes the clipboard nor shows a tooltip; a null string throws
        /// and the exception is shown as a message box.
        /// </summary>
        public static void CopyAndShowTooltip(string strText)
        {
            try
            {
                if (strText.Length > 0)
                {
                    gVar.SmallTooltip.IsOpen = false;
                    // SetDataObject puts the text on the system clipboard. If that call throws,
                    // for example because another process holds the clipboard, the catch skips the
                    // tooltip and only the error message appears.
                    Clipboard.SetDataObject(strText);
                    // The hint is the localized text for key 30324, a space, then the copied text
                    // as wrapped by gFun.SngQuote.
                    ShowTooltip( gFun.ReadTextFromLanguage("30324")+" "+ gFun.SngQuote(strText));                     
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs only once; later calls keep the existing tooltip. ShowTooltip depends on this
        /// having run first, because a null tooltip throws there.
        /// </summary>
        public static void InitSmallTooltip()
        {
            try
            {
                if (gVar.SmallTooltip == null)
                {
                    gVar.SmallTooltip = new ToolTip();
                    // MousePoint placement anchors the tooltip at the pointer, and the empty
                    // PlacementRectangle adds no extra area to that anchor, so the offsets set
                    // next are measured from the pointer itself.
                    gVar.SmallTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    gVar.SmallTooltip.PlacementRectangle = new System.Windows.Rect();
                    // An offset of 20 to the right and 30 down keeps the hint beside the cursor
                    // rather than under it.
                    gVar.SmallTooltip.HorizontalOffset = 20;
                    gVar.SmallTooltip.VerticalOffset = 30;
                    // A minimum width of 100 keeps very short messages from producing a narrow
                    // box.
                    gVar.SmallTooltip.MinWidth = 100;
                    // The tooltip is created closed; it only opens when ShowTooltip sets IsOpen.
                    gVar.SmallTooltip.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Binds the query result to the combo. The optional void item is an all-null row placed at
        /// index 0, so it lets the user pick no value. If the requested index is out of range,
        /// index 0 is selected instead. Returns false on a null table or an exception.
        /// </summary>
        public static Boolean cboLoadFromDB(ComboBox cbo, string strSql,Boolean blnAddVoidItem=true,Boolean blnNeedShowDefaultValue=false,int intShowingIndex=0)
        {
            Boolean blnRetValue = false;
            try
            {
                DataTable dt = new DataTable();
                dt = MysqlClass.GetDataTable(strSql);
                // A null table returns false before ItemsSource is touched, so the combo keeps
                // whatever items it had before.
                if (dt == null)
                {
                    return false;
                }
                if (blnAddVoidItem)
                {
                  
                    // NewRow gives a row with the query's columns, all DBNull. Inserting it at 0
                    // shifts every loaded row down by one, so intShowingIndex counts the void row;
                    // with the void item on, index 1 is the first real row.
                    DataRow dr = dt.NewRow();
                    dt.Rows.InsertAt(dr, 0);
                }
                // The items become the DataRowView entries of the table's default view, so
                // cbo.Items.Count below includes the void row when one was added.
                cbo.ItemsSource = dt.DefaultView;
                if (blnNeedShowDefaultValue)
                {
                    //显示 下标0
                    if (cbo.Items.Count > 0 && intShowingIndex<cbo.Items.Count)
                    {
                        // The index is used only when it is below the item count. For example,
                        // with 3 items a request for index 5 falls through to the else branch and
                        // selects index 0.
                        cbo.SelectedIndex = intShowingIndex; ;
                    }
                    else
                    {
                        cbo.SelectedIndex = 0;
                    }
                }
                blnRetValue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // blnRetValue stays false only when the catch ran, so this branch and the return below
            // it map an exception to false and a completed bind to true.
            if (blnRetValue == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Counts the current owner's warehouses with is_valid=1. The owner ID is concatenated into
        /// the SQL text, so gVar.gstrOwnerID must already hold the logged-in owner's numeric ID.
        /// </summary>
        public static int GetTotalWarehouse()
        {
            int intTotalWarehouse = 0;
            try
            {
                // count(*) is always returned, so Parse normally succeeds; on failure the method
                // returns 0.
                intTotalWarehouse = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from warehouse where owner_id=" + gVar.gstrOwnerID + " and is_valid=1 ", false));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Stays 0 when the query or int.Parse throws, so a caller cannot tell a failure from
            // an owner with no warehouses.
            return intTotalWarehouse;
        }
        /// <summary>
        /// 从数据库加载仓库数据, 保存到一个内存列表中.
        /// 必须已经登陆成功,并且gVar.gstrOwnerID不为空为前提
        /// </summary>
        public static void LoadWarehouseFromDB()
        {
            MySqlDataReader Reader = null;
            try
            {
                // The list is cleared first so that a second load rebuilds it instead of appending
                // duplicate entries.
                if (gVar.glstWarehouse.Count>0)
                {
                    //clear list
                    gVar.glstWarehouse.Clear();
                }
                // This query does not filter on is_valid, unlike GetTotalWarehouse, so the list
                // holds every warehouse row of the owner, ordered by warehouse_id.
                MySqlCommand cmd = new MySqlCommand("select * from warehouse where owner_id=@owner_id order by warehouse_id asc ", MysqlClass.Connection) {CommandTimeout=gConst.TIMEOUT_CMD};
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // The reader holds the shared MysqlClass.Connection until it is closed. The
                // finally block closes it even after an exception, so later commands on that
                // connection can run.
                Reader = cmd.ExecuteReader();
                while (Reader.Read())                       //读取结果集
                {
                    WarehouseClass oWarehouse = new WarehouseClass();
                    // ToString on a DBNull column gives an empty string, so a NULL name is stored
                    // as "" rather than null.
                    oWarehouse.WarehouseID = Reader["warehouse_id"].ToString();
                    oWarehouse.WarehouseName = Reader["warehouse_name"].ToString();
                    gVar.glstWarehouse.Add(oWarehouse);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
            }
        }
        /// <summary>
        /// 获取仓库编号, 依据一个仓库名称, 要求先运行加载函数.
        /// </summary>
        /// <param name="strWarehouseName"></param>
        /// <returns></returns>
        public static string GetWarehouseID(string strWarehouseName)
        {
            // Linear search that compares both names after ToLower, so "main" matches "MAIN", and
            // the first match in list order wins.
            int i = 0;
            string strWarehouseID = null;
            try
            {
                for (i=0; i < gVar.glstWarehouse.Count; i++)
                {
                    if (String.Compare(strWarehouseName.ToLower() ,gVar.glstWarehouse[i].WarehouseName.ToLower())==0)
                    {
                        strWarehouseID = gVar.glstWarehouse[i].WarehouseID;
                        break;
                    }
                }//for
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Null when no name matches, when the list is empty because LoadWarehouseFromDB has
            // not run, or when a null strWarehouseName throws at ToLower and the catch reports it.
            return strWarehouseID;
        }

        /// <summary>
        /// A base directory under a WindowsApps folder is taken to mean a packaged Store install;
        /// the comparison ignores case.
        /// </summary>
        public static bool IsFromMSStore()
        {
            bool blnRetVal = false;
            try
            {
                blnRetVal =   AppDomain.CurrentDomain.BaseDirectory.ToLower().Contains("WindowsApps".ToLower());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
        public static void InitINIFile()
        {
            try
            {
               
                // Each INI object is created only while its gVar field is null, so repeated calls
                // keep the existing instances.
                if (gVar.giniConfig == null)
                {                  
                    // The shared config path is built from the application's base directory, which
                    // ends with a directory separator, so the relative part is appended directly.
                    gVar.giniConfig = new IniFile(AppDomain.CurrentDomain.BaseDirectory + @"Resources\Config\config.ini");
                }

                if (gVar.giniLocal == null)
                {
                    // GetLocalDir's result is concatenated without adding a separator, so the file
                    // lands inside that folder only if the returned path already ends with one.
                    gVar.giniLocal = new IniFile(GetLocalDir() + @"local_config.ini");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }
        /// <summary>
        /// Loads the owner's prefix-setting rows into gVar.dtblVoucherNoStartLetter, which
        /// GetNewDocNo reads from row 0. The owner ID is concatenated into the SQL text.
        /// </summary>
        public static Boolean LoadVoucherNoStartLetterToDataTable()
        { 
            Boolean blnRetValue = false;
            try
            {
                gVar.dtblVoucherNoStartLetter = MysqlClass.GetDataTable("select * from voucher_no_start_letter where owner_id=" + gVar.gstrOwnerID);
                // True whenever GetDataTable does not throw, even if it yields null or no rows;
                // false only after a caught exception.
                blnRetValue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            } 
            return blnRetValue;
        }
        /// <summary>
        /// 获取单据字段名
        /// </summary>
        /// <param name="intVoucherType"></param>
        /// <param name="blnIsReturn"></param>
        /// <returns></returns>
        private static string   GetFiledNameOfVoucherNoStartLetter(int intVoucherType,Boolean blnIsReturn)
        { 
            // Maps a document type constant to the column of voucher_no_start_letter that holds
            // that type's prefix. Return documents are told apart by their own constants, SR and
            // PR, which map to the _return columns.
            string strFieldName = null;
            try
            {
                switch (intVoucherType)
                {
                    case gConst.DOC_TYPE_QTN:
                        strFieldName = "sq";
                        break;
                    case gConst.DOC_TYPE_SB:
                        strFieldName = "sale_bill";
                        break;
                    case gConst.DOC_TYPE_SR:
                        strFieldName = "sale_bill_return";
                        break;
                    case gConst.DOC_TYPE_SO:
                        strFieldName = "sale_order";
                        break;
                    case gConst.DOC_TYPE_RECEIVE_PAYMENT:
                        strFieldName = "receipt";
                        break;
                    case gConst.DOC_TYPE_MAKE_PAYMENT:
                        strFieldName = "payment_bill";
                        break;
                    case gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        strFieldName = "pi";
                        break;
                    case gConst.DOC_TYPE_PR:
                        strFieldName = "pi_return";
                        break;
                    case gConst.DOC_TYPE_PO:
                        strFieldName = "po";
                        break;
                    case gConst.DOC_TYPE_EXPENSE:
                        strFieldName = "expense";
                        break;
                    case gConst.DOC_TYPE_INCOME:
                        strFieldName = "income";
                        break;
                    case gConst.DOC_TYPE_INVENTORY_TRANSFER:
                        strFieldName = "goods_transfer";
                        break;
                    case gConst.DOC_TYPE_INVENTORY_ADJUSTMENT:
                        strFieldName = "stock_count";
                        break;
                    case gConst.DOC_TYPE_IGR:
                        strFieldName = "internal_stockin";
                        break;
                    case gConst.DOC_TYPE_IGI:
                        strFieldName = "internal_stockout";
                        break;
                    default:
                        // An unlisted type returns null at once; GetNewDocNo treats that as an
                        // undefined prefix and warns the user.
                        return null;

                }//switch
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFieldName;
        }
        /// <summary>
        /// Collects the trailing run of digits 1 through 9 from the right and stops at the first
        /// non-digit or at a '0'. For example, "AB123" gives 123, "AB120" gives 0, and "A105" gives
        /// 5. A run longer than int allows makes int.Parse throw, and that exception is not caught
        /// here.
        /// </summary>
        public static int ExtractNumberFromRight(string input)
        {
            // A null input throws at input.Length, and that exception is not caught here. An empty
            // input skips the loop and returns 0.
            string numberStr = string.Empty;

            // 从右往左遍历字符串
            for (int i = input.Length - 1; i >= 0; i--)
            {
                char currentChar = input[i];

                // 如果是数字, 将其添加到结果中
                if (char.IsDigit(currentChar) && currentChar!='0')
                {
                    // Each digit is prepended, so scanning "A123" from the right builds "3", then
                    // "23", then "123".
                    numberStr = currentChar + numberStr;
                }
                else
                {
                    // 如果遇到非数字字符, 跳出循环
                    break;
                }
            }

            // 如果结果字符串不为空, 则转换为整数
            if (!string.IsNullOrEmpty(numberStr))
            {
                // char.IsDigit also accepts non-ASCII decimal digits, which int.Parse does not
                // read, so such characters make this call throw.
                return int.Parse(numberStr);
            }

            // 如果没有找到数字, 则返回0或者其他默认值
            return 0;
        }


        /// <summary>
        /// Builds a document number as prefix + year (4 or 2 digits) + optional MMDD + optional
        /// separator + sequence. Example: prefix "SB", 2-digit year, month and day on, separator
        /// "-", minimum 4 digits, sequence 7, date 2024-03-05 gives "SB240305-0007". Returns ""
        /// when the voucher type has no prefix field, and null when the sequence row cannot be
        /// inserted or read back or any step throws.
        /// </summary>
        public static string GetNewDocNo(string strOwnerID,int intUserID,DateTime DateDocument,int intVoucherType, Boolean blnIsReturn=false)
        {
            string strNewDocNo = null,strStartLetter=null, strStartLetterFieldName= null;
            string strYear = null, strMonth = null, strDate = null, strMaxNo = null;
            string strSeparatorSign = null;
           
            // These defaults are overwritten from the prefix table before use; a failed read jumps
            // to the catch rather than keeping them.
            int intNumberOfDigitsForYear = 1 ,intNumberOfDigitsForMinSN=4;
            int intIncludeMonthAndDay = 0;

            int intMaxNo = 0;

            try
            {
                // The prefix table is loaded lazily on first use; afterwards only row 0 is read,
                // so one prefix row per owner is assumed and a missing row raises an exception
                // that is caught below.
                if (gVar.dtblVoucherNoStartLetter == null ||  gVar.dtblVoucherNoStartLetter.Rows.Count==0)
                {
                    // Reloads only when the table is missing or empty. A reload that still gives
                    // no rows makes the Rows[0] read below throw.
                    LoadVoucherNoStartLetterToDataTable();
                }
                //查找字段类型名
                strStartLetterFieldName = GetFiledNameOfVoucherNoStartLetter(intVoucherType, blnIsReturn);
                // An empty name is treated like null: the user sees the prefix-definition message
                // and the method returns "" rather than null.
                if (strStartLetterFieldName == null || strStartLetterFieldName.Length<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11332"));//11332=单据号前缀定义错误!请先定义各单据号前缀再尝试新增单据.
                    return "";
                }
                // ToString on a DBNull prefix column gives "", so a type with no stored prefix
                // produces a number that starts directly with the year.
                strStartLetter = gVar.dtblVoucherNoStartLetter.Rows[0][strStartLetterFieldName].ToString();
                // Any value other than 4 gives a two-digit year, so 1, 2 or 3 all produce the same
                // result.
                intNumberOfDigitsForYear = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["number_of_digits_for_the_year"].ToString());
                // These settings go through int.Parse, so a NULL column, which prints as "",
                // throws and the method returns null.
                intIncludeMonthAndDay = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["include_month_and_day"].ToString());
                // Only a value of 1 turns the separator on; any other value leaves it out even if
                // separator_sign holds text.
                int intIncludeSeparatorSign = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["include_separator_sign"].ToString());
                strSeparatorSign = gVar.dtblVoucherNoStartLetter.Rows[0]["separator_sign"].ToString();
                // The minimum number of sequence digits; it drives both the padding format and the
                // upper bound further down.
                intNumberOfDigitsForMinSN = int.Parse(gVar.dtblVoucherNoStartLetter.Rows[0]["min_num_of_digits_for_sn"].ToString());

                // D4 pads years below 1000, for example 987 gives "0987". This four-digit string
                // is both the year key written to voucher_no and the source of the two-digit form.
                strYear = String.Format("{0:D4}", DateDocument.Year);//0001

                //添加单据编号, 插入到voucher_no表, 使用年份分开
                int intAffectedRows = MysqlClass.ExecuteSQL("insert into voucher_no(voucher_type_id,owner_id,year_of_voucher,max_no,user_id) values(" + intVoucherType.ToString() + "," + strOwnerID + "," + strYear + ",(select ifnull(max(max_no),0)+1 from voucher_no new_table where voucher_type_id="+intVoucherType.ToString()+" and owner_id="+strOwnerID+ " and year_of_voucher="+ strYear + " ) ," + intUserID.ToString() + ")");
                // The insert above computes the next number in a subquery over rows with the same
                // type, owner and four-digit year, plus one. Numbering therefore restarts at 1
                // each calendar year and runs separately per type; if SB's highest max_no for 2024
                // is 6, the new row gets 7.
                if (intAffectedRows<=0)
                {
                  return null;
                }
                //读取刚刚插入的结果, 获取其编号
                strMaxNo = MysqlClass.GetOneFieldValue("select max_no from voucher_no where row_id=LAST_INSERT_ID()");
                // LAST_INSERT_ID returns the auto-increment value last generated on the same MySQL
                // connection. The read therefore finds the row just inserted only if both
                // statements run through the same connection and row_id is the auto-increment
                // column.
                if (strMaxNo == null || strMaxNo.Length <= 0)
                {
                    return null;
                }
                intMaxNo = int.Parse(strMaxNo);

                strNewDocNo = strStartLetter;
                if (intNumberOfDigitsForYear != 4)
                {
                    // strYear is always four digits from the D4 format above, so Substring(2, 2)
                    // takes the last two digits, e.g. 2024 gives "24".
                    strYear = strYear.Substring(2, 2);//取右2位 年份
                }
                strNewDocNo = strNewDocNo + strYear;

                // Month and day come from DateDocument, each padded to two digits, so 5 March
                // gives "0305".
                if (intIncludeMonthAndDay == 1)
                { 
                    strNewDocNo = strNewDocNo + String.Format("{0:D2}", DateDocument.Month);//取2位月份
                    strNewDocNo = strNewDocNo + String.Format("{0:D2}", DateDocument.Day);//取2位日期

                }

                if (intIncludeSeparatorSign == 1)
                {
                    strNewDocNo = strNewDocNo + strSeparatorSign;
                }
                //根据intNumberOfDigitsForMinSN 补齐单号(左边是字母+右边是数字)
                int intMaxNoWithMinDigits = (int)Math.Pow(10, intNumberOfDigitsForMinSN) - 1;
                // One less than 10 to the power of the minimum digits: 9999 for 4 digits and 0 for
                // 0 digits.
                string formatString = "";
                // Builds a custom numeric format of N zeros, e.g. "0000" for 4, so 7 formats as
                // "0007".
                for (int s = 0; s < intNumberOfDigitsForMinSN; s++)
                {
                    formatString += "0";
                }
                string strPaddedMaxNo = null;
                // Numbers below the bound are zero-padded. A number at or above it is written in
                // full, so 9999 with 4 digits gives "9999" either way and 12345 gives "12345",
                // never truncated.
                if (intMaxNo < intMaxNoWithMinDigits)
                {
                    strPaddedMaxNo = intMaxNo.ToString(formatString); //得到 000001
                }
                else
                {
                    strPaddedMaxNo = intMaxNo.ToString();//这样得到不截断
                }

                strNewDocNo = strNewDocNo + strPaddedMaxNo;


            }
            catch (Exception ex)
            {
                // If the exception comes after the insert, the voucher_no row stays, so the next
                // call for that type and year receives the following number.
                strNewDocNo = null;
                MessageBox.Show(ex.Message);
            }

            return strNewDocNo;
        }
        /// <summary>
        /// 超过当前允许新增单据记录 2016-11-29
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        public static Boolean IsOverRestrictedQtyOfVoucher(string strTableName, DateTime DateDocument, Boolean blnShowMsg = true)
        {
            // Only an expired online or local trial is checked; every other license returns false.
            // The table name is concatenated into the SQL text, so it must name a table that has
            // owner_id and voucher_date columns.
            string strCurrentQty = null;
            string strRestrictedQty = null;
            Boolean blnRetVal = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        //Online tiral but trial expired
                        strCurrentQty = MysqlClass.GetOneFieldValue("select count(*) as total from " + strTableName + " where owner_id=" + gVar.gstrOwnerID + " and year(voucher_date) =" + String.Format("{0:D4}", DateDocument.Year)+ " and month(voucher_date)="+ String.Format("{0:D2}", DateDocument.Month));
                        // A count that comes back null or empty is treated as not over the limit.
                        if (strCurrentQty == null || strCurrentQty.Length <= 0)
                        {
                            return false;
                        }
                        strRestrictedQty = MysqlClass.GetOneFieldValue("select restricted_qty_of_voucher from owner  where owner_id=" + gVar.gstrOwnerID);
                        // The limit counts documents in the month of DateDocument. With a limit of
                        // 30, thirty March documents already make a new March document over the
                        // limit. A NULL limit makes int.Parse throw, and the catch returns false.
                        if (int.Parse(strCurrentQty) < int.Parse(strRestrictedQty))
                        {
                            return false;
                        }
                        blnRetVal = true;
                        if (blnShowMsg==true)
                        {
                            // The "?" in the localized text is replaced by the stored limit.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30369").Replace("?", strRestrictedQty));
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }


        /// <summary>
        /// Other records (customers, suppliers, goods ...) of an expired online trial: same as
        /// SysFunction.IsOverRestrictedQtyOfOthers.
        /// </summary>
        public static bool IsOverRestrictedQtyOfOthers(string strTableName, bool blnShowMsg = true)
        {
            return SysFunction.IsOverRestrictedQtyOfOthers(strTableName, blnShowMsg);
        }
        /// <summary>
        /// 超过当前允许新增商品数量  20201025
        /// </summary>
        /// <param name="intNumberToAdd"></param>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        public static Boolean IsOverRestrictedQtyOfGoods(int intNumberToAdd,Boolean blnShowMsg = true)
        {
            // Unlike the voucher check, this adds the number of goods about to be created and
            // allows reaching the limit exactly. With a limit of 100 and 98 valid goods, adding 2
            // returns false and adding 3 returns true.
            string strCurrentQty = null;
            string strRestrictedQty = null;
            Boolean blnRetVal = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial==1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        //Online tiral but trial expired
                        strCurrentQty = MysqlClass.GetOneFieldValue("select count(*) as total from goods  where owner_id=" + gVar.gstrOwnerID+ " and is_valid=1");
                        if (strCurrentQty == null || strCurrentQty.Length <= 0)
                        {
                            return false;
                        }
                        strRestrictedQty = MysqlClass.GetOneFieldValue("select restricted_qty_of_goods from owner  where owner_id=" + gVar.gstrOwnerID);
                        int intRestrictedQty = int.Parse(strRestrictedQty);
                        if (int.Parse(strCurrentQty)+ intNumberToAdd <= intRestrictedQty)
                        {
                            return false;
                        }
                        blnRetVal = true;
                        if (blnShowMsg == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30207").Replace("?", strRestrictedQty));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
        public static Boolean IsOverRestrictedQtyOfUser(Boolean blnShowMsg = true)
        {
            // Counts only users with forbid_login=0 and reports over the limit once that count
            // reaches restricted_qty_of_user. With a limit of 3, three active users already block
            // a fourth.
            string strCurrentQty = null;
            string strRestrictedQty = null;
            Boolean blnRetVal = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        //Online tiral but trial expired
                        strCurrentQty = MysqlClass.GetOneFieldValue("select count(*) as total from user  where owner_id=" + gVar.gstrOwnerID+ " and forbid_login=0");
                        if (strCurrentQty == null || strCurrentQty.Length <= 0)
                        {
                            return false;
                        }
                        strRestrictedQty = MysqlClass.GetOneFieldValue("select restricted_qty_of_user from owner  where owner_id=" + gVar.gstrOwnerID);
                        int intRestrictedQty = int.Parse(strRestrictedQty);
                        if (int.Parse(strCurrentQty)  < intRestrictedQty)
                        {
                            return false;
                        }
                        //30370=只允许创建 ? 个用户帐号。
                        blnRetVal = true;
                        if (blnShowMsg == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30370").Replace("?", strRestrictedQty));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }

        /// <summary>
        /// An expired trial is checked first and returns early. Otherwise edition type 1 is always
        /// over the limit, and the message shows 1 as the allowed count; every other edition
        /// returns false.
        /// </summary>
        public static Boolean IsOverRestrictedQtyOfWarehouse( Boolean blnShowMsg = true)
        {
            string strCurrentQty = null;
            string strRestrictedQty = null;
            Boolean blnRetVal = false;

            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.IsLocalTrial == 1)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        //Online tiral but trial expired
                        strCurrentQty = MysqlClass.GetOneFieldValue("select count(*) as total from warehouse  where owner_id=" + gVar.gstrOwnerID+ " and is_valid=1");
                        // An empty count skips both the trial limit and the edition check,
                        // returning false.
                        if (strCurrentQty == null || strCurrentQty.Length <= 0)
                        {
                            return false;
                        }
                        strRestrictedQty = MysqlClass.GetOneFieldValue("select restricted_qty_of_warehouse from owner  where owner_id=" + gVar.gstrOwnerID);
                        int intRestrictedQty = int.Parse(strRestrictedQty);
                        // Same reached-equals-over rule as the user check: a limit of 2 with two
                        // valid warehouses returns true.
                        if (int.Parse(strCurrentQty)< intRestrictedQty)
                        {
                            return false;
                        }
                        //30371=只允许创建 ? 个仓库。
                        blnRetVal = true;
                        if (blnShowMsg == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30371").Replace("?", strRestrictedQty));
                        }
                        return blnRetVal;
                    }
                }
                // gLicense is null-checked only here, while the trial test above already
                // dereferences it; a null license throws there and the exception is caught.
                if (gVar.gLicense != null && gVar.gLicense.EditionType==1)
                {
                    //个人版本不可以创建仓库
                    blnRetVal = true;
                    if (blnShowMsg == true)
                    {
                        // The message is the localized text for key 30371 with "?" replaced by 1.
                        MessageBox.Show(gFun.ReadTextFromLanguage("30371").Replace("?", 1.ToString()));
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
            return blnRetVal;
        }
        /// <summary>
        /// 禁止用户受限制个数外的账户登陆.
        /// </summary>
        /// <param name="strOwnerID"></param>
        /// <returns></returns>
        public static Boolean DisableUserWhenBecameFreeEdition(string strOwnerID)
        {
            // Applies only to the online trial once it has expired. Users are ordered by user_id,
            // admins are excluded, and every non-admin after the first restricted_qty_of_user - 1
            // is forbidden to log in, which leaves one slot for the admin. Example: with a limit
            // of 3 and non-admins 11, 12, 13, 14, users 13 and 14 are blocked.
            string strScope = null;
            // The method returns true when it finishes without error, including when no update was
            // needed. It returns false after a caught exception or when ExecuteSQL reports a
            // negative count.
            Boolean blnRetVal = false;
            int intTotalUsers = 0;
            int intFreeUsers = 0;
            int intCurrent = 0;
            MySqlDataReader Reader = null;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true)
                {
                    if (gVar.gblnHasExpired == true)
                    {
                        //1.读取数量
                        //Online tiral but trial expired
                        intTotalUsers = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from user   where owner_id=" + gVar.gstrOwnerID + "  and forbid_login=0"));
                        // The total counts admins too, since it has no is_admin filter, while the
                        // list read below leaves admins out.
                        intFreeUsers = int.Parse(MysqlClass.GetOneFieldValue("select restricted_qty_of_user from owner  where owner_id=" + gVar.gstrOwnerID));

                        // If every active user is an admin, the scope stays empty and the update
                        // text becomes "in ()", which MySQL rejects; that error is caught and the
                        // method returns false.
                        if (intTotalUsers > intFreeUsers)
                        {
                            // The counts above use gVar.gstrOwnerID, while this list uses the
                            // strOwnerID argument.
                            MySqlCommand cmd = new MySqlCommand("select user_id from user where owner_id=@owner_id and forbid_login=0 and is_admin=0 order by user_id asc ", MysqlClass.Connection) { CommandTimeout = 100 };
                            cmd.Parameters.AddWithValue("@owner_id", strOwnerID);
                            Reader = cmd.ExecuteReader();

                            //3.组装uid       
                            intCurrent = 0;
                            strScope = "";
                            while (Reader.Read())                       //读取结果集
                            {
                                intCurrent = intCurrent + 1;
                                // With a limit of 0 or 1 the test passes from the first row, so
                                // every non-admin user is added to the scope.
                                if (intCurrent > intFreeUsers - 1)
                                {
                                    if (strScope.Length > 0)
                                    {
                                        strScope = strScope + ",";
                                    }
                                    strScope = strScope + Reader["user_id"].ToString();
                                }
                            }
                            // The reader is closed before the update runs because the shared
                            // connection cannot execute another command while a data reader is
                            // still open on it.
                            if (Reader != null)
                            {
                                if (!Reader.IsClosed)
                                {
                                    Reader.Close();
                                }
                                Reader = null;
                            }
                            // The IDs are joined with commas and wrapped in parentheses, for
                            // example "(13,14)", to form the IN list of the update.
                            strScope = "(" + strScope + ")";
                            //更新user表的字段forbid_login  =1 禁止
                            if (MysqlClass.ExecuteSQL("update user set forbid_login=1 where user_id in " + strScope) < 0)
                            {
                                // Only a negative result counts as failure; an update that changes
                                // zero rows still lets the method return true.
                                return false;
                            }
                        }


                    }
                }
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
            }
            return blnRetVal;
        }

        public static void DatagridScrollIntoRow(DataGrid grd, int intIndex, Boolean blnSelectRow = false)
        {
            try
            {
                // An index past the end is ignored. A negative index passes this test and is then
                // skipped by the check below.
                if (intIndex > grd.Items.Count - 1)
                {
                    // Also returns when the grid is empty, because any index is then greater than
                    // Count - 1, which is -1.
                    return;
                }
                if (intIndex >= 0)
                {
                    //询问索引是有作用的
                    DataGridRow row = (DataGridRow)grd.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    // With virtualization, off-screen rows have no container until they are
                    // scrolled in. UpdateLayout forces the row to be generated so it can be
                    // fetched again and selected.
                    if (row == null)
                    {
                        grd.ScrollIntoView(grd.Items[intIndex]);
                        grd.UpdateLayout();
                        row = (DataGridRow)grd.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    }
                    else
                    {
                        grd.ScrollIntoView(grd.Items[intIndex]);
                    }

                    // If the row still has no container after scrolling, the grid stays scrolled
                    // but nothing is selected or focused.
                    if ((row != null) && blnSelectRow)
                    {
                        row.IsSelected = true;
                        // Focus moves keyboard focus to the row, so arrow keys continue from it.
                        row.Focus();
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Screens 1080 px or taller use 100. From 900 px the value is 7% of the height, e.g. 900
        /// gives 63; below that it is 5%, e.g. 768 gives 38.4, which rounds to 38.
        /// </summary>
        public static Decimal GetTopForLayout()
        {
            Decimal decVal = 100;
            try
            {
                // PrimaryScreenHeight is in device-independent units, not physical pixels. A
                // 1080-pixel screen at 150% scaling reports 720, which takes the 5% branch and
                // gives 36.
                double dblDeviceHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                if (dblDeviceHeight >= 1080)
                {
                    decVal= 100;
                }
                else if (dblDeviceHeight >= 900)
                {
                    decVal = gFun.MyRound((decimal)(dblDeviceHeight * 0.07), 0);
                }
                else
                {
                    decVal = gFun.MyRound((decimal)(dblDeviceHeight * 0.05), 0);
                }              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Stays 100 if reading the screen size or rounding throws.
            return decVal;
        }

        private static Boolean ExistedDataByID(string strSql, string strID)
        {
            MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
            cmd.Parameters.AddWithValue("@id", strID);
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            using (MySqlDataReader Reader = cmd.ExecuteReader())
            {
                // HasRows is true when the query returns at least one row, which is why the
                // callers add "limit 0,1". The using block closes the reader, leaving the shared
                // connection free for the next check.
                return Reader.HasRows;
            }
        }

        public static Boolean IsUsedSA(string strID)
        {
            Boolean blnRetVal = false;
            try
            {
                //settlement_account_id
                if (ExistedDataByID("select row_id from money_io  where settlement_account_id=@id and owner_id=@owner_id  limit 0,1", strID)==true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // A failed check is reported as in use (true). The other IsUsed methods below
                // follow the same rule.
                blnRetVal = true;
            }
            return blnRetVal;
        }

        public static Boolean IsUsedDeliveryMethods(string strID)
        {
            Boolean blnRetVal = false;
            try
            {
                // A delivery method counts as used if it appears on any sales bill, quotation or
                // order.
                if (ExistedDataByID("select owner_id from sb  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }
                if (ExistedDataByID("select owner_id from sq  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }
                if (ExistedDataByID("select owner_id from so  where delivery_way_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                blnRetVal = true;
            }
            return blnRetVal;
        }

        /// <summary>
        /// Only sales bills are searched for the delivery status.
        /// </summary>
        public static Boolean IsUsedDeliveryStatus(string strID)
        {
            Boolean blnRetVal = false;
            try
            {
                if (ExistedDataByID("select owner_id from sb  where delivery_status_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                blnRetVal = true;
            }
            return blnRetVal;
        }

        /// <summary>
        /// Returns true at the first match among customer/supplier records, sales bills and sales
        /// orders; later queries are skipped.
        /// </summary>
        public static Boolean IsUsedPaymentTerms(string strID)
        {
            Boolean blnRetVal = false;
            try
            {
                //1.被客户与供应商使用
                if (ExistedDataByID("select row_id from customer_supplier  where payment_terms_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }

                //sbl 销售出库
                if (ExistedDataByID("select sbid from sb  where payment_tearms_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }
                //sol 销售订单
                if (ExistedDataByID("select soid from so  where payment_tearms_id=@id and owner_id=@owner_id  limit 0,1", strID) == true)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                blnRetVal = true;
            }
            return blnRetVal;
        }

        public static Boolean IsUsedUnit(string strID)
        {
            string strSql = null;
            Boolean blnRetVal = false;
            try
            {
                strSql = "select goods_id from goods  where owner_id=@owner_id";
                // When double units are on, both the small and the big unit must be checked;
                // otherwise only the small unit is stored on goods.
                if (gVar.SysPara.EnabledDoubleUnits == true)
                {
                    strSql = strSql + " and (small_unit_id = @id or big_unit_id=@id)";
                }
                else
                {
                    strSql = strSql + " and small_unit_id = @id";
                }
                // The row limit is appended after the unit condition so it applies to the whole
                // filter.
                strSql = strSql + "  limit 0,1";
                if (ExistedDataByID(strSql, strID) == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                blnRetVal = true;
            }
            return blnRetVal;
        }
        /// <summary>
        /// 加载公司信息和打印设置
        /// </summary>
        /// <returns></returns>
        public static void LoadCompanyInfo()
        {
            MySqlDataReader Reader = null;

            try
            {

                // The company object is created once and reused, so later calls overwrite its
                // fields in place.
                if (gVar.gMyCompany == null)
                {
                    gVar.gMyCompany = new CompanyClass();
                }
                MySqlCommand cmd = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                Reader = cmd.ExecuteReader();
                // Only the first row is read. If the owner row is missing, the fields keep their
                // previous values, which are the defaults on the very first load.
                if (Reader.Read())                       //读取结果集
                {
                    gVar.gMyCompany.CompanyName = Reader["owner_name"].ToString();
                    gVar.gMyCompany.Address = Reader["address"].ToString();
                    gVar.gMyCompany.Mobile = Reader["mobile"].ToString();
                    gVar.gMyCompany.Tel = Reader["tel"].ToString();
                    gVar.gMyCompany.Fax = Reader["fax"].ToString();
                    gVar.gMyCompany.Contact = Reader["contact"].ToString();
                    gVar.gMyCompany.Email = Reader["email"].ToString();
                    // Each NULL column is stored as an empty string through ToString.
                    gVar.gMyCompany.CompanyBankAccount = Reader["bank_account"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed even after an exception, because the shared connection
                // cannot run another command while it is open.
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
            }
        }
    }
}
