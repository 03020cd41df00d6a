/*
 * Static helpers for the goods-entry grids: they keep an ObservableCollection<GoodsChoseClass> of
 * document lines in order, add, insert, clone and remove rows, and fill rows from DataSet results,
 * batch selections, date pickers and parsed GS1 barcodes. Rows are matched by SN, a per-form
 * counter that the caller passes by ref and that each add or insert advances. RowNo is the 1-based
 * display position, which UpdateAllRowNo rewrites after inserts and removals. Other helpers run
 * count and lookup queries through MysqlClass scoped by gVar.gstrOwnerID, set grid column
 * visibility from gVar.SysPara flags, and resolve the local, temporary and program-data folders
 * and the trial ini file. Most methods catch their own exceptions, show the message in a
 * MessageBox and return their default value instead of throwing.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
namespace seltalor.MyClass
{
    partial class sysFun
    {
        //Function to check if we need to reload the customer/ supplier due to customer/ supplier to be add or removed
        public static bool NeedReloadCS(bool blnIsCustomer)
        {
            // Defaults to false, so an empty cached collection or any exception reports that no
            // reload is needed.
            bool blnNeedReload = false;
            try
            {
                int intTotalCS;
                if (blnIsCustomer )
                {
                    // Only a non-empty customer cache is compared; an empty one skips the count
                    // query and keeps the false result. Example: 12 cached customers against 13
                    // counted rows gives true.
                    if (gVar.gcolCustomers.Count > 0)
                    {
                        intTotalCS = GetTotalNumberOfCS(blnIsCustomer);
                        blnNeedReload = gVar.gcolCustomers.Count != intTotalCS ? true : false;
                    }
                }
                else
                {
                    // Same comparison against the supplier cache: any count difference, up or
                    // down, asks for a reload, but an edit that leaves the count unchanged does
                    // not.
                    if (gVar.gcolSuppliers.Count > 0)
                    {
                        intTotalCS = GetTotalNumberOfCS(blnIsCustomer);
                        blnNeedReload = gVar.gcolSuppliers.Count != intTotalCS ? true : false;
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeedReload;
        }
        //Function To get total number of Customer / Supplier
        public static int GetTotalNumberOfCS(bool blnIsCustomer)
        {
            string strSQL;
            int intType;
            // Zero is returned when the query yields nothing or fails, and NeedReloadCS compares
            // that zero against its cache like any other count.
            int intRetVal = 0;
            try
            {
                // Counts only the current owner's rows that are not reserved; the type filter is
                // appended below, so one query text serves both customers and suppliers.
                string strFrom = "select count(*) from customer_supplier " +
                                 "where owner_id=" + gVar.gstrOwnerID + " and is_reserved=0";
                string strWhereCustomerOrSupplier;
                if (blnIsCustomer)
                {
                    intType = gConst.TYPE_CUSTOMER;
                }
                else
                {
                    intType = gConst.TYPE_SUPPLIER;
                }
                strWhereCustomerOrSupplier = " and type=" + intType.ToString();

                strSQL = strFrom + strWhereCustomerOrSupplier;

                // strSQL is reused to hold the single scalar result; a null or empty result leaves
                // the count at 0, and a non-numeric one throws into the catch.
                strSQL = MysqlClass.GetOneFieldValue(strSQL, false);
                if (strSQL != null && strSQL.Length>0)
                {
                    intRetVal = int.Parse(strSQL);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intRetVal;

        }
        // Function to update all row number of collection of colGoodsChose
        public static void UpdateAllRowNo(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // RowNo is the 1-based position as text, so after this loop a row's RowNo
                    // equals its index plus one; SN is left untouched, so SN lookups still find
                    // the same rows.
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Function to set Visible of grd for Item
        public static void SetVisibleGridForItemBase(DataGrid grd, int intIndexBarcode, int intIndexBrand, int intIndexModel, int intIndexSpec)
        {
            // Each column index is used as given; an index outside grd.Columns throws, the catch
            // shows the message, and the columns after it keep their previous visibility.
            try
            {
                //barcode
                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[intIndexBarcode].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexBarcode].Visibility = Visibility.Collapsed;
                }
                //brand
                if (intIndexBrand >= 0)
                {
                    if (gVar.SysPara.EnabledBrand)
                    {
                        grd.Columns[intIndexBrand].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[intIndexBrand].Visibility = Visibility.Collapsed;
                    }
                }
                //model
                if (gVar.SysPara.EnabledModel)
                {
                    grd.Columns[intIndexModel].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexModel].Visibility = Visibility.Collapsed;
                }
                //spec
                if (gVar.SysPara.EnabledSpec)
                {
                    grd.Columns[intIndexSpec].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexSpec].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Function to get local folder
        public static string GetLocalDir()
        {
            string strRetVal="";
            try
            {
                // Installs flagged by gVar.gblnIsFromMSStore use a fixed folder under
                // C:\ProgramData; others use a Local folder beside the executable, with
                // BaseDirectory concatenated directly, so it is expected to end with a separator.
                if (gVar.gblnIsFromMSStore)
                {
                    strRetVal = @"C:\ProgramData\jalleTia\jalleTia System\Local";
                }
                else
                {
                    strRetVal= AppDomain.CurrentDomain.BaseDirectory + @"Local";
                }
                // The trailing backslash lets callers append a file name directly to the returned
                // folder.
                strRetVal += @"\";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRetVal;
        }
        public static string GetTempDir()
        {
            string strRetVal = "";
            try
            {
                // Same choice between a fixed ProgramData folder and a folder beside the
                // executable as GetLocalDir, but an exception here is swallowed with no message
                // and the empty string or partial path is returned.
                if (gVar.gblnIsFromMSStore)
                {
                    strRetVal = @"C:\ProgramData\jalleTia\jalleTia System\Temp";
                }
                else
                {
                    strRetVal = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Template\Temp";
                }
                strRetVal += @"\";
            }
            catch
            {
            }
            return strRetVal;
        }
        /// <summary>
        /// 创建并获取程序数据目录
        /// </summary>
        /// <returns></returns>
        public static string CreateProramDataDir()
        {
            // 初始化返回值
            string strRetVal = null;
            // blnRetVal becomes true only after the whole folder chain is in place; the finally
            // block turns any earlier failure into a null return, which SaveTrialCompanyIDToIni
            // checks before writing.
            bool blnRetVal = false;
            try
            {
                // 设置根目录路径
                strRetVal = @"C:\ProgramData";
                // 如果根目录不存在则创建它
                if (!(System.IO.Directory.Exists(strRetVal)))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }

                // 设置jalleTia子目录路径并创建目录
                strRetVal = strRetVal + @"\iYoulike";
                // Each level is checked and created in turn while strRetVal grows by one segment,
                // so the returned value is the deepest system folder.
                if (!(System.IO.Directory.Exists(strRetVal)))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }

                // 设置系统目录路径并创建目录
                strRetVal = strRetVal + @"\iYoulike System";
                if (!(System.IO.Directory.Exists(strRetVal)))
                {
                    System.IO.Directory.CreateDirectory(strRetVal);
                }

                // 设置并创建Temp子目录
                string strTemp = strRetVal + @"\Temp";
                if (!(System.IO.Directory.Exists(strTemp)))
                {
                    System.IO.Directory.CreateDirectory(strTemp);
                }
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                // 显示错误信息
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 如果操作不成功，将返回值设为null
                if (!blnRetVal)
                {
                    strRetVal = null;
                }
            }
            return strRetVal;  // 返回程序数据目录路径
        }
        //Function to get All SOID
        public static string GetAllSOID(string strSBID)
        {
            string strRetVal="";
            try
            {
                long lngSBID;
                // A non-numeric strSBID returns the empty string before any query runs; parsing to
                // long also means only the parsed number is placed into the SQL text.
                if (!long.TryParse(strSBID, out lngSBID))
                {
                    return strRetVal;
                }
                // Collects the distinct non-zero soid values of this owner's stock_io rows for the
                // voucher, limited to voucher types 3 and 4 and joined with commas by
                // group_concat, then passes the text through gFun.RemoveExtraChar with a comma
                // argument.
                strRetVal = gFun.RemoveExtraChar(MysqlClass.GetOneFieldValue("select group_concat(distinct soid separator ',') " +
                    " from stock_io " +
                    "where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id in (3,4) and voucher_id=" + lngSBID.ToString() + " and soid>0", false), ",");
                // A null result, such as when no stock_io row matches, is normalised to the empty
                // string so callers always receive a string.
                if (strRetVal == null)
                {
                    strRetVal = "";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRetVal;
        }
        //Function to get Trial Company ID
        public static int GetTrialCompanyID()
        {
            string strIniPath;
            // -1 stands for no trial company and is returned when the ini file is absent or
            // reading it throws.
            int intRetVal = -1;
            try
            {
                strIniPath = @"C:\ProgramData\jalleTia\jalleTia System\trial.ini";
                if (File.Exists(strIniPath))
                {
                    IniFile oIniFile = new IniFile(strIniPath);
                    intRetVal = oIniFile.ReadInt("trial", "company_id", -1);
                    // Reading also sets the global gVar.ServerID, defaulting to 1 when the key is
                    // missing; when the file is absent, ServerID keeps its previous value.
                    gVar.ServerID = oIniFile.ReadInt("trial", "server_id", 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intRetVal;
        }
        /// <summary>
        /// 保存试用公司信息到配置文件。
        /// 此函数主要用于保存试用公司的相关ID信息到指定的配置文件中，如果文件不存在则创建新文件。
        /// </summary>
        /// <param name="strCompanyID">试用公司的ID字符串。</param>
        /// <param name="intServerID">服务器ID的整数值。</param>
        /// <returns>成功保存返回true；否则返回false。</returns>
        public static bool SaveTrialCompanyIDToIni(string strCompanyID, int intServerID)
        {
            string strIniPath;
            IniFile oIniFile = null;
            bool blnRetVal = false;
            try
            {
                // CreateProramDataDir returns null on failure, in which case nothing is written
                // and false is returned.
                strIniPath = CreateProramDataDir();
                if (strIniPath == null)
                {
                    return false;
                }
                string strDestFile = strIniPath + @"\trial.ini";
                // When no trial.ini exists yet, the template from Resources\Config is copied in
                // first so the new file starts with the template's other entries; if the template
                // is also missing, the writes below proceed without it.
                if (!(File.Exists(strDestFile)))
                {
                    string strTemp = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Config\trial.ini";
                    if (File.Exists(strTemp))
                    {
                        string strDest = strIniPath + @"\trial.ini";
                        File.Copy(strTemp, strDest, true);
                    }
                }
                oIniFile = new IniFile(strDestFile);
                // int.Parse throws on an empty or non-numeric strCompanyID; the catch then shows
                // the message and false is returned, with server_id left unwritten.
                oIniFile.WriteInt("trial", "company_id", int.Parse(strCompanyID));
                oIniFile.WriteInt("trial", "server_id", intServerID);
                blnRetVal = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oIniFile != null)
                {
                    oIniFile = null;
                }
            }
            return blnRetVal;
        }
        // 根据条形码或货品代码获取货品ID
        // 参数: strCode - 货品条形码或货品代码
        // 返回: 货品ID的字符串表示，如果找不到则返回null
        public static string GetGoodsIDFromCode(string strCode)
        {
            string strSQL;
            // Stays null when an exception occurs; otherwise it holds whatever GetOneFieldValue
            // returns for the query.
            string strGoodsID = null;
            try
            {
                // 根据是否启用条形码功能来引用适当的SQL查询
                if (gVar.SysPara.EnabledBarcode)
                {
                    // With barcodes enabled, strCode may match either the barcode or the goods
                    // code; otherwise only goods_code is compared.
                    strSQL = "select goods_id from goods " +
                        " where owner_id=" + gVar.gstrOwnerID + " " +
                        " and (barcode=" + gFun.SngQuote(strCode) + " or goods_code=" + gFun.SngQuote(strCode) + ")";
                }
                else
                {
                    strSQL = "select goods_id from goods where  " +
                        " owner_id=" + gVar.gstrOwnerID + " and goods_code=" + gFun.SngQuote(strCode);
                }
                // Only valid goods are considered, and limit 0,1 keeps one row; with no ORDER BY,
                // if one item's barcode equals another item's goods code, whichever row MySQL
                // returns first is used.
                strSQL += " and is_valid=1 " +
                        " limit 0,1";
                strGoodsID = MysqlClass.GetOneFieldValue(strSQL, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strGoodsID;
        }
        // 更新显示的有效期到商品选择列表
        // 参数: oDatePicker - 日期选择器控件
        //       mcolGoodsChose - 商品选择列表
        public static void UpdateDisplayedExpirationToColGoodsChose(DatePicker oDatePicker, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // The DatePicker's Tag carries the SN of the row it edits; without a Tag there is no
            // row to update, so nothing happens.
            if (oDatePicker.Tag == null)
            {
                return;
            }
            // If no date is selected, GetDisplayedExpiration returns an empty string after showing
            // a message, and that empty string is still written to the matching row.
            string strDisplayedExpiration= GetDisplayedExpiration(oDatePicker);
            string strSN = oDatePicker.Tag.ToString();
            UpdateDisplayedExpirationDate(strDisplayedExpiration,strSN, mcolGoodsChose);

        }
        // 更新显示的有效期到初始化列表
        // 参数: oDatePicker - 日期选择器控件
        //       lstInitial - 初始化列表
        public static void UpdateDisplayedExpirationToLstInitial(DatePicker oDatePicker, ObservableCollection<InitialClass> lstInitial)
        {
            // Same flow as the GoodsChose variant; the InitialClass overload of
            // UpdateDisplayedExpirationDate is chosen by the collection type.
            if (oDatePicker.Tag == null)
            {
                return;
            }
            string strDisplayedExpiration = GetDisplayedExpiration(oDatePicker);
            string strSN = oDatePicker.Tag.ToString();
            UpdateDisplayedExpirationDate(strDisplayedExpiration, strSN,lstInitial);
        }
        // 获取用户在DatePicker上显示的有效期
        // 参数: oDatePicker - 用户界面上的DatePicker控件
        // 返回: 格式化后的有效期字符串
        public static string GetDisplayedExpiration(DatePicker oDatePicker)
        {
            // An empty string is returned when no date is selected, because SelectedDate.Value
            // throws and the catch shows the message. Example: year 7, month 3, day 9 with
            // separator "-" pads to 0007-03, plus -09 when show_day_of_expiration_date is set.
            string strRetVal = "";
            try
            {
                // 从DatePicker获取选定的日期
                DateTime dt = oDatePicker.SelectedDate.Value;

                // 初始化有效期字符串，包含年份和月份
                // 使用零个数字格式化：D4为四位数字，D2为两位数字
                strRetVal = dt.Year.ToString("D4") +
                            gVar.SysPara.expiration_date_separator +
                            dt.Month.ToString("D2");

                // 如果系统参数指定显示有效期的日期
                if (gVar.SysPara.show_day_of_expiration_date)
                {
                    // 添加分隔符和日期
                    strRetVal += gVar.SysPara.expiration_date_separator +
                                 dt.Day.ToString("D2");
                }
            }
            catch (Exception ex)
            {
                // 如果发生错误，显示错误消息
                MessageBox.Show(ex.Message);
            }
            // 返回格式化后的有效期字符串
            return strRetVal;
        }
        // 更新初始化列表中指定序号的商品的有效期
        // 参数: strDisplayedExpiration - 显示用的有效期
        //       strSN - 商品序号
        //       lstInitial - 初始化列表
        public static void UpdateDisplayedExpirationDate(string strDisplayedExpiration, string strSN, ObservableCollection<InitialClass> lstInitial)
        {
            try
            {
                // A null or empty SN returns at once; a non-numeric SN throws in int.Parse and
                // ends in the catch.
                if (strSN == null || strSN.Length<=0 )
                {
                    return;
                }
                int i, intSN = int.Parse(strSN);
                // InitialClass.SN is compared as a number, and only the first row whose SN matches
                // is updated; no match leaves the list unchanged.
                for (i = 0; i < lstInitial.Count; i++)
                {
                    if (intSN==lstInitial[i].SN)
                    {
                        lstInitial[i].DisplayedExpirationDate = strDisplayedExpiration;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        // 更新商品选择集合中指定序号的商品的有效期
        // 参数: strDisplayedExpiration - 显示用的有效期
        //       strSN - 商品序号
        //       mcolGoodsChose - 商品选择集合
        public static void UpdateDisplayedExpirationDate(string strDisplayedExpiration, string strSN, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                // A null or empty SN returns at once; a non-numeric SN throws in int.Parse and
                // ends in the catch with a message.
                if (strSN == null || strSN.Length<=0 )
                {
                    return;
                }
                int i, intSN = int.Parse(strSN);
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // GoodsChoseClass.SN is text and is parsed for each row; a row with an empty
                    // or non-numeric SN throws and stops the search, even if a later row would
                    // match.
                    if (intSN == int.Parse(mcolGoodsChose[i].SN) )
                    {
                        mcolGoodsChose[i].DisplayedExpirationDate = strDisplayedExpiration;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        // 解析GS1条码并返回GS1对象
        // 参数: strCode - GS1条码字符串
        // 返回: GS1对象
        public static GS1Class ParseGS1(string strCode)
        {
            DateTime dt;
            string strExpirationDate = null;
            string strBatch = null;
            string strGTIN = null;
            string strCurYear2, strMonth, strDay, strFullExpirationDate;
            int i, intCurYear2, intMonth, intDay;
            GS1Class oGS1Class=null;
            // Returns null without a message when the code is empty, when expiration dates or GS1
            // DataBar expanded composite parsing are disabled, or when the code is too short or
            // does not match; a null strCode throws on Length and also ends as null after the
            // catch.
            try
            {
                // 如果有效期长度为0，则直接返回空
                if (strCode.Length == 0)
                {
                    return null;
                }
                // 如果系统参数未启用有效期，则直接返回空
                if (!gVar.SysPara.EnabledExpirationDate)
                {
                    return null;
                }
                // 如果未启用GS1数据库扩展组合，则直接返回空
                if (!gVar.SysPara.enabled_gs1_databar_expanded_composite)
                {
                    return null;
                }
                // 去除字符串首尾空格
                strCode = strCode.Trim();

                // 如果字符串长度小于26，则直接返回空
                int intLength = strCode.Length;
                // Strings shorter than 26 characters after trimming are rejected before the
                // regular expression runs.
                i = 26;
                if (intLength < i)
                {
                    return null;
                }
                // 定义正则表达式
                string pattern = @"01(\d{14})17(\d{6})(?:30\d+)?10([0-9A-Za-z]+)";

                // 使用正则表达式匹配解析
                Match match = Regex.Match(strCode, pattern);
                // The pattern finds application identifier 01 with a 14-digit GTIN, 17 with a
                // six-digit YYMMDD expiry, an optional 30 followed by digits, then 10 with an
                // alphanumeric batch; it is not anchored, so leading characters are skipped.
                // Example: 01 01234567890128 17 270400 10 AB12 written without spaces gives GTIN
                // 01234567890128, expiry 270400 and batch AB12.
                if (match.Success)
                {
                    strGTIN = match.Groups[1].Value;
                    strExpirationDate = match.Groups[2].Value;
                    strBatch = match.Groups[3].Value;

                }
                else
                {
                    return null;
                }

                Console.WriteLine($"有效期: {strExpirationDate}");
                Console.WriteLine($"批号: {strBatch}");
                Console.WriteLine($"GTIN: {strGTIN}");

                // 如果有效期为空或者批号为空或者GTIN为空，则直接返回空
                if (strExpirationDate == null || strBatch == null || strGTIN == null)
                {
                    return null;
                }

                // 有效期的年份，月份和日期部分
                strCurYear2 = DateTime.Now.Year.ToString().Substring(0, 2) + strExpirationDate.Substring(0, 2);
                // strCurYear2 takes its century from the first two digits of the current year, so
                // expiry digits 27 become 2027 while the current year starts with 20.
                strMonth = strExpirationDate.Substring(2, 2);
                strDay = strExpirationDate.Substring(4, 2);

                //转换变量类型
                intCurYear2 = int.Parse(strCurYear2);
                // These parses get only digits from the regex groups; the DateTime constructor
                // below can still throw for a month outside 1 to 12 or an impossible day, and the
                // catch turns that into a null result.
                intMonth = int.Parse(strMonth);
                intDay = int.Parse(strDay);
                
                // 设置格式化后的有效期字符串
                strFullExpirationDate = strCurYear2 + gVar.SysPara.expiration_date_separator + strMonth;

                // 如果显示日期选项被选中，则添加日期部分
                if (gVar.SysPara.show_day_of_expiration_date)
                {
                    // The day is appended from the original text, so a 00 day is displayed as 00,
                    // while ExpirationDate below uses the month's last day.
                    strFullExpirationDate += gVar.SysPara.expiration_date_separator + strDay;
                }

                // 当日期为00时，取当月的最后一天
                if (intDay == 0)
                {
                    // A 00 day is replaced by the month's length: for expiry 270400,
                    // DaysInMonth(2027, 4) gives 30, so ExpirationDate falls on the 30th.
                    intDay = System.DateTime.DaysInMonth(intCurYear2, intMonth);
                }
                // 初始化DateTime对象
                dt = new DateTime(intCurYear2, intMonth, intDay);

                // 构建并返回GS1对象
                oGS1Class = new GS1Class();
                oGS1Class.BatchNo = strBatch;
                oGS1Class.ExpirationDate = dt;
                oGS1Class.DisplayedExpirationDate = strFullExpirationDate;
                oGS1Class.GTIN = strGTIN;
            }
            catch (Exception ex)
            {
                // Any exception also yields null, so callers cannot tell a disabled feature, a
                // malformed code and an invalid date apart by the return value.
                oGS1Class = null;
                MessageBox.Show(ex.Message);
            }
            return oGS1Class;
        }
        //Function to load all express company
        public static void cboLoadExpressCompany(ComboBox cbo,bool blnAddVoidItem=true)
        {
            string strSQL;
            decimal decExRate;
            // The reader is declared outside the try so the finally block can close it whether or
            // not loading succeeded.
            MySqlDataReader oDataReader=null;
            ObservableCollection<CSClass> colCS = new ObservableCollection<CSClass>();
            try
            {
                // When shipping in purchasing is disabled, no query runs and the combo box's
                // ItemsSource is left as it was.
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strSQL = "select customer_supplier.row_id,customer_supplier.cs_name";
                    // The currency columns and the left join are added under the same
                    // multi-currency flag; the left join keeps shipping companies that have no
                    // currency row.
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSQL += ",customer_supplier.currency_id,currency.currency_code,currency.currency_symbol,currency.format_id,currency.is_primary,currency.ex_rate";
                    }
                    strSQL += " from customer_supplier ";
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSQL += " left join currency on customer_supplier.currency_id=currency.row_id ";
                    }
                    // type=2 with is_shipping_company=1 selects this owner's shipping companies,
                    // sorted by name for display.
                    strSQL = strSQL + " where customer_supplier.owner_id=" + gVar.gstrOwnerID +
                    " and customer_supplier.type=2 and customer_supplier.is_shipping_company=1 " +
                    " order by customer_supplier.cs_name asc";
                    // The command runs on the shared MysqlClass.Connection with the global command
                    // timeout; an open reader blocks other commands on that connection until the
                    // finally block closes it.
                    oDataReader = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                    while (oDataReader.Read())
                    {
                        CSClass oCS = new CSClass();
                        oCS.id = oDataReader["row_id"].ToString();
                        oCS.name = oDataReader["cs_name"].ToString();
                        
                        // When the multi-currency branch is not taken, the entry gets the primary
                        // currency's ID, code, symbol and format with an exchange rate of one.
                        if (gVar.SysPara.EnableMCurrencyPurchase && oCS.CurrencyID > 0)
                        {
                            oCS.CurrencyID = int.Parse(oDataReader["currency_id"].ToString());
                            oCS.CurrencyCode = oDataReader["currency_code"].ToString();
                            oCS.CurrencySymbol = oDataReader["currency_symbol"].ToString();
                            oCS.IsPrimary = int.Parse(oDataReader["is_primary"].ToString());
                            oCS.FormatID = int.Parse(oDataReader["format_id"].ToString());
                            // A primary currency always gets rate 1; any other takes ex_rate, and
                            // either value is rounded to ExchangeRateDP decimals.
                            if (oCS.IsPrimary == 1)
                            {
                                decExRate = decimal.One;
                            }
                            else
                            {
                                decExRate = decimal.Parse(oDataReader["ex_rate"].ToString());
                            }
                            oCS.ExRate = gFun.MyRound(decExRate, gVar.SysPara.ExchangeRateDP);
                        }
                        else
                        {
                            oCS.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                            oCS.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                            oCS.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            oCS.IsPrimary = 1;
                            oCS.FormatID = gVar.PrimaryCurrency.FormatID;
                            oCS.ExRate = decimal.One;
                        }
                        colCS.Add(oCS);
                    }
                   
                    // The optional blank entry at index 0 has null id and name, giving the list an
                    // empty first choice ahead of the sorted companies.
                    if (blnAddVoidItem)
                    {
                        CSClass oEmptyCS = new CSClass();
                        oEmptyCS.id = null;
                        oEmptyCS.name = null;
                        colCS.Insert(0, oEmptyCS);
                    }
                    cbo.ItemsSource = colCS;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh flag is cleared in finally, so it is reset even when the query fails
                // and the list was not reloaded.
                gVar.NeedRefreshSupplier_PI_ExpressCompany = false;
                if (oDataReader !=null && !oDataReader.IsClosed)
                {
                    oDataReader.Close();
                }
            }
        }
        /// <summary>
        /// 根据单据类型ID获取单据分类
        /// </summary>
        /// <param name="intMsgID">单据类型ID，用于识别具体的单据类型</param>
        /// <returns>返回单据分类，分类值根据单据类型ID比较后确定，初始化为-1，表示未分类</returns>
        public static int GetDocCateogry(int intMsgID)
        {
            // 初始化单据分类为-1，表示初始未分类状态
            int intDocCategory = -1;
            // Any message ID not listed in the switch, including
            // MSG_ID_INVENTORY_ADJUSTMENT_IMPORT used by AddItemFromDataSet, keeps the -1 result.
            try
            {
                // 根据单据类型ID进行分类判断
                switch (intMsgID)
                {
                    case gConst.MSG_ID_QTN:
                    case gConst.MSG_ID_SO:
                    case gConst.MSG_ID_CREATE_SO_FROM_QTN:
                    case gConst.MSG_ID_SB:
                    case gConst.MSG_ID_CREATE_INVOICE_FROM_SO:
                    case gConst.MSG_ID_PAYMENT_RECEIPT:
                        intDocCategory = gConst.DOC_CATEGORY_SALES;
                        break;
                    case gConst.MSG_ID_PO:
                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                    case gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO:
                    case gConst.MSG_ID_PAYMENT_VOUCHER:
                        intDocCategory = gConst.DOC_CATEGORY_PURCHASE;
                        break;
                    case gConst.MSG_ID_INVENTORY_TRANSFER:
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                        intDocCategory = gConst.DOC_CATEGORY_INVENTORY;
                        break;
                }
            }
            catch (Exception ex)
            {
                // 捕获并显示任何异常
                MessageBox.Show(ex.Message);
            }
            // 返回单据分类
            return intDocCategory;
        }
        // 函数用于检查商品是否已存在于集合中
        // 参数1: 包含所有商品选择项的ObservableCollection对象
        // 参数2: 需要检查的商品ID
        // 返回值: 如果商品存在于集合中则返回true，否则返回false
        public static bool ExistGoodsInCollection(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intGoodsID)
        {
            // 初始化返回值为false，假设商品不在集合中
            bool blnRetVal = false;
            // Rows with a null GoodsID are skipped; a non-numeric GoodsID throws, the catch shows
            // the message and false is returned even if a later row would match.
            try
            {
                // 遍历商品选择集合
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // 如果找到匹配的商品ID，则更新返回值为true
                    if (mcolGoodsChose[i].GoodsID != null && intGoodsID == int.Parse(mcolGoodsChose[i].GoodsID))
                    {
                        blnRetVal = true;
                        break; // 找到匹配项即结束循环
                    }
                }
            }
            catch (Exception ex)
            {
                // 捕获并显示异常信息
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
        // 从数据集添加商品项到列表中，intIndexOfDataSet代表想要添加的行

        public static bool AddItemFromDataSet(int intMsgID, DataSet oDS, int intIndexOfDataSet, ObservableCollection<GoodsChoseClass> mcolGoodsChose, ref int mintSN)
        {
            // Returns true once the row is placed; on failure the message is shown and false
            // returned, with mintSN possibly already advanced.
            bool blnRetVal = false;
            try
            {
                GoodsChoseClass oGoodsChose = new GoodsChoseClass();
                
                // The caller's SN counter is advanced first, so every added row gets a fresh SN,
                // including a row that replaces an empty one.
                mintSN++;

                oGoodsChose.IsNewAdded = true;
                oGoodsChose.IsEnabled = true;

                oGoodsChose.SN = mintSN.ToString();
                // RowNo is set to the SN here, not to the position; a later UpdateAllRowNo is what
                // makes RowNo match positions again.
                oGoodsChose.RowNo = mintSN.ToString();
                // All fields come from the row at intIndexOfDataSet in the first table; a missing
                // column throws and aborts the add.
                oGoodsChose.GoodsID = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_id"].ToString();
                if (gVar.SysPara.EnabledBrand)
                {
                    oGoodsChose.BrandName = oDS.Tables[0].Rows[intIndexOfDataSet]["brand_name"].ToString();
                }
                oGoodsChose.GoodsCode = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_code"].ToString();
                oGoodsChose.Barcode = oDS.Tables[0].Rows[intIndexOfDataSet]["barcode"].ToString();
                oGoodsChose.GoodsName = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_name"].ToString();
                oGoodsChose.Model = oDS.Tables[0].Rows[intIndexOfDataSet]["model"].ToString();
                oGoodsChose.Spec = oDS.Tables[0].Rows[intIndexOfDataSet]["spec"].ToString();
                oGoodsChose.Category = oDS.Tables[0].Rows[intIndexOfDataSet]["category_name"].ToString();
                oGoodsChose.Remark = oDS.Tables[0].Rows[intIndexOfDataSet]["remark"].ToString();
                oGoodsChose.SmallUnitID = oDS.Tables[0].Rows[intIndexOfDataSet]["unit_id_su"].ToString();
                oGoodsChose.SmallUnitName = oDS.Tables[0].Rows[intIndexOfDataSet]["unit_name_su"].ToString();
                // Double units need both the system flag and the goods' own enabled_double_units
                // value of 1; otherwise there is no big unit and the conversion rate is 1.
                if (gVar.SysPara.EnabledDoubleUnits && (int.Parse(oDS.Tables[0].Rows[intIndexOfDataSet]["enabled_double_units"].ToString())==1))
                {
                    oGoodsChose.EnabledDoubleUnits = true;
                    oGoodsChose.BigUnitID = oDS.Tables[0].Rows[intIndexOfDataSet]["unit_id_lu"].ToString();
                    oGoodsChose.BigUnitName = oDS.Tables[0].Rows[intIndexOfDataSet]["unit_name_lu"].ToString();
                    // The conversion rate is rounded to ConversationRateDP decimals before it is
                    // stored.
                    oGoodsChose.UnitConversionRate = gFun.MyRound(decimal.Parse(oDS.Tables[0].Rows[intIndexOfDataSet]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                }
                else
                {
                    oGoodsChose.EnabledDoubleUnits = false;
                    oGoodsChose.BigUnitID = null;
                    oGoodsChose.BigUnitName = null;
                    oGoodsChose.UnitConversionRate = decimal.One;
                }
                oGoodsChose.DetailID = null;
                // New rows always start in the small unit, whichever unit modes the goods support.
                oGoodsChose.UnitID = oGoodsChose.SmallUnitID;
                oGoodsChose.UnitName = oGoodsChose.SmallUnitName;
                oGoodsChose.UsingSmallUnit = true;
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // Each user-defined field is read only when UDFs are enabled globally, that
                    // field is enabled, and the column is not DBNull; otherwise it keeps its
                    // GoodsChoseClass default.
                    if (gVar.SysPara.EnabledGoodsUDF1 && !(oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf1"] is System.DBNull))
                    {
                        oGoodsChose.UDF1 = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf1"].ToString();
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2 && !(oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf2"] is System.DBNull))
                    {
                        oGoodsChose.UDF2 = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf2"].ToString();
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3 && !(oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf3"] is System.DBNull))
                    {
                        oGoodsChose.UDF3 = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf3"].ToString();
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4 && !(oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf4"] is System.DBNull))
                    {
                        oGoodsChose.UDF4 = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf4"].ToString();
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5 && !(oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf5"] is System.DBNull))
                    {
                        oGoodsChose.UDF5 = oDS.Tables[0].Rows[intIndexOfDataSet]["goods_udf5"].ToString();
                    }
                }
                oGoodsChose.IsEnabled = true;
                // IsEnabled was just set to true, so the unit switch icon here depends on
                // EnabledDoubleUnits alone.
                if (oGoodsChose.EnabledDoubleUnits && oGoodsChose.IsEnabled)
                {
                    oGoodsChose.IsVisibleForSwitchUnitIcon = true;
                }
                else
                {
                    oGoodsChose.IsVisibleForSwitchUnitIcon = false;
                }
                oGoodsChose.EnabledBatchNo = false;
                // Batch numbers require both the system flag and the goods' enabled_batch_no value
                // of 1; a non-numeric value throws.
                if (gVar.SysPara.EnabledBatchNo && int.Parse(oDS.Tables[0].Rows[intIndexOfDataSet]["enabled_batch_no"].ToString()) == 1)
                {
                    oGoodsChose.EnabledBatchNo = true;
                }

                // Stock-count quantity is set only for inventory adjustment: a manual adjustment
                // starts at 0 and an import takes actual_qty from the DataSet; other message IDs
                // leave it unset.
                switch (intMsgID)
                {
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                        oGoodsChose.QTYStockCount = "0";
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT_IMPORT:
                        oGoodsChose.QTYStockCount = oDS.Tables[0].Rows[intIndexOfDataSet]["actual_qty"].ToString();
                        break;
                }


                // 检查集合中是否有初始项，并根据需要补充商品信息
                if (mcolGoodsChose.Count > 0)
                {
                    // 如果集合最后一行是空行，则用商品信息替换该行
                    if ((mcolGoodsChose[mcolGoodsChose.Count-1].GoodsID == null))
                    {
                        // A trailing row without a GoodsID is the blank entry row, so it is
                        // overwritten instead of leaving a blank line above the new item. Example:
                        // [A, blank] becomes [A, new], while [A, B] becomes [A, B, new].
                        mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoodsChose;
                    }
                    else
                    {
                        mcolGoodsChose.Add(oGoodsChose);
                    }
                }
                else
                {
                    // 否则直接添加新的商品项
                    mcolGoodsChose.Add(oGoodsChose);
                }
                blnRetVal = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
        //Function to get Trace Inventory
        public static string GetWhereForTrackInventory(bool blnHideTrackingInvenotryGoods)
        {
            // Returns an SQL fragment beginning with " and " for appending to a WHERE clause that
            // includes the goods table; with the flag true it keeps goods whose track_inventory is
            // 1, and with it false no filter is added.
            string strWhere = "";
            try
            {
                if (blnHideTrackingInvenotryGoods)
                {
                    strWhere = " and goods.track_inventory=1";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strWhere;
        }
        // 移除空行 from mcolGoods
        public static void RemoveEmptyRows(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // i advances only past kept rows; after RemoveAt the next row shifts into position i,
            // so it is checked without incrementing.
            int i = 0;
            bool blnHasRemoved = false;
            try
            {
                // 遍历mcolGoods，移除商品ID为空的行
                while (i < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[i].GoodsID == null)
                    {
                        // 如果只有一行记录，则保留该行
                        if (mcolGoodsChose.Count == 1)
                        {
                            // A lone remaining row is kept even when empty, so the grid keeps one
                            // entry row. Example: [blank, blank] becomes [blank], and [A, blank,
                            // blank] becomes [A].
                            break;
                        }
                        // 多于一行记录则删除该行数据
                        mcolGoodsChose.RemoveAt(i);
                        if (!blnHasRemoved)
                        {
                            blnHasRemoved = true;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                // Row numbers are rewritten only when something was removed, since removal is the
                // only change made here.
                if (blnHasRemoved)
                {
                    //Update All Row No
                    UpdateAllRowNo(mcolGoodsChose);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        // Function - Add Empty Goods Item
        public static void AddEmptyGoodsItem(ObservableCollection<GoodsChoseClass> mcolGoodsChose, ref int mintSN, int intDocCategory, TextBlock txtTotalRows, int intTotoalToAdd = 1, bool blnIsReturn = false)
        {
            try
            {
                // Adds intTotoalToAdd blank rows; zero or a negative count adds none.
                for (int i = 0; i < intTotoalToAdd; i++)
                {
                    mintSN++;
                    GoodsChoseClass oGoodsChose = new GoodsChoseClass();

                    oGoodsChose.IsNewAdded = true;
                    oGoodsChose.IsEnabled = true;
                    oGoodsChose.IsVisibleRemove = true;

                    // RowNo is computed before Add, so a list of 5 rows gets a new row numbered 6;
                    // each row also takes the next SN from the caller's counter.
                    oGoodsChose.RowNo = (mcolGoodsChose.Count + 1).ToString();
                    oGoodsChose.SN = mintSN.ToString();
                    SetEnabledPrice(oGoodsChose, intDocCategory);
                    mcolGoodsChose.Add(oGoodsChose);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Function to insert an empty row into grd
        public static void InsertRow(DataGrid grd, ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strCurSN, ref int mintSN, int intDocCategory, string strTextBoxName, TextBlock txtTotalRows, string strQty = "1")
        {
            int intPosition, intIndex;
            bool blnAddBelow = true;
            try
            {
                intIndex = int.Parse(strCurSN);
                // GetIndexOfmcolGoods finds the position of the row whose SN is strCurSN; the new
                // row goes next to that row.
                intPosition = GetIndexOfmcolGoods(mcolGoodsChose, strCurSN);

                // Only a filled first row prompts: Yes inserts below, No inserts above, and Cancel
                // returns without inserting. For any other row, or an empty first row, the new row
                // goes below.
                if (intPosition == 0 && mcolGoodsChose[intPosition].GoodsID != null)
                {
                    MessageBoxResult result =
                    MessageBox.Show(gFun.ReadTextFromLanguage("11617") + "\n" + gFun.ReadTextFromLanguage("11625") + "\n" + gFun.ReadTextFromLanguage("11626"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNoCancel);
                    if (result == MessageBoxResult.Yes)
                    {
                        blnAddBelow = true;
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        blnAddBelow = false;
                    }
                    else
                    {
                        return;
                    }
                }

                //Insert to mcolGoods
                GoodsChoseClass oGoodsChose = new GoodsChoseClass();
                oGoodsChose.IsNewAdded = true;
                oGoodsChose.IsEnabled = true;
                oGoodsChose.IsVisibleRemove = true;
                // The new row takes the next SN from the caller's counter before it is inserted.
                mintSN = mintSN + 1;
                oGoodsChose.SN = mintSN.ToString();
                SetEnabledPrice(oGoodsChose, intDocCategory);

                //Add below or above this row 
                if (blnAddBelow)
                {
                    // Example: the current row at position 2 inserts the new row at 3 when below,
                    // or at 2 when above, which pushes the current row down.
                    intIndex = intPosition+1;
                }
                else
                {
                    intIndex = intPosition;
                }
                mcolGoodsChose.Insert(intIndex, oGoodsChose);

                // Insertion shifts later rows, so every RowNo is rewritten, the total rows label
                // is refreshed when given, and the named TextBox in the new row receives focus.
                UpdateAllRowNo(mcolGoodsChose);

                if (txtTotalRows != null)
                {
                    txtTotalRows.Text = GetTotalRows(mcolGoodsChose).ToString();
                }
                //Focus TextBox in Grd
                FocusTextBoxOnGrid(grd, intIndex, strTextBoxName);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Function to Copy Cell in Grd
        public static void CopyGridCell(RoutedEventArgs e, DataGrid grd)
        {
            string strCBValue = null;
            try
            {
                // The event is marked handled and the small tooltip closed before anything else,
                // so even a cell without a column does not pass the event on.
                e.Handled = true;
                gVar.SmallTooltip.IsOpen = false;
                DataGridCellInfo oCell = grd.CurrentCell;

                // 获取单元格的值
                if (oCell.Column == null)
                {
                    return;
                }
                // Text cells yield a TextBlock directly; template cells are searched for a
                // TextBlock descendant, and cells with neither copy nothing.
                FrameworkElement element = oCell.Column.GetCellContent(oCell.Item);
                //如果是TextBlock
                if (element is TextBlock)
                {
                    strCBValue = (oCell.Column.GetCellContent(oCell.Item) as TextBlock).Text;
                }
                //否则在单元格内容中查找TextBlock
                else
                {
                    TextBlock txtTemp = GridClass.FindVisualChild<TextBlock>(element, gConst.CTRL_TEXTBLOCK, "", false);
                    if (txtTemp != null)
                    {
                        strCBValue = txtTemp.Text;
                    }

                }

                // 如果获得了有效的文本，将其复制到剪贴板
                if (strCBValue != null)
                {
                    sysFun.CopyAndShowTooltip(strCBValue);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Function to Focus TextBox on Grid
        public static void FocusTextBoxOnGrid(DataGrid grd, int intIndex, string strTextBoxName)
        {
            try
            {
                // An index past the last item returns without focusing anything.
                if (intIndex > grd.Items.Count - 1)
                {
                    return;
                }
                // ContainerFromIndex returns null for a row whose container has not been
                // generated, such as one scrolled out of view under virtualization, and then
                // nothing is focused.
                var row = grd.ItemContainerGenerator.ContainerFromIndex(intIndex) as DataGridRow;
                if (row != null)
                {
                    TextBox txt = GridClass.FindVisualChild<TextBox>(row, gConst.CTRL_TEXTBOX, strTextBoxName);
                    if (txt != null)
                    {
                        // SelectAll after Focus means typing replaces the current value instead of
                        // appending to it.
                        txt.Focus();
                        txt.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        // 更新mcolGoodsChose中指定SN的批号和有效期信息
        public static bool UpdateBatchNoAndExpiration(ObservableCollection<GoodsChoseClass> mcolGoodsChose, GS1Class oGS1, string strSN)
        {
            int i;
            int intSN;
            bool blnRetVal = false;
            try
            {
                // A null SN returns false, as does an SN that matches no row.
                if (strSN == null)
                {
                    return false;
                }
                // 解析索引参数
                intSN = int.Parse(strSN);

                // 遍历mcolGoodsChose，查找匹配的SN
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Only the first row with that SN receives the batch number, expiry date and
                    // displayed expiry; a non-numeric SN in an earlier row throws and ends in the
                    // catch with false.
                    if (intSN == int.Parse(mcolGoodsChose[i].SN))
                    {
                        // 更新找到的GoodsChose对象的批号和有效期
                        mcolGoodsChose[i].BatchNo = oGS1.BatchNo;
                        mcolGoodsChose[i].ExpirationDate = oGS1.ExpirationDate;
                        mcolGoodsChose[i].DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                        blnRetVal = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // 显示错误信息
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
        /// <summary>
        /// 处理选择的批次号
        /// </summary>
        /// <param name="mcolGoodsChose">商品选择集合</param>
        /// <param name="intIndexOfmcolGoodsChose">商品选择集合的索引</param>
        /// <param name="oDS">批次数据集</param>
        /// <param name="mintSN">SN码</param>
        /// <returns></returns>
        public static bool HandleSelectBatchNo(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIndexOfmcolGoodsChose, DataSet oDS, ref int mintSN)
        {
            // Returns true after the loop even when no batch was checked; false comes only from an
            // exception, by which point earlier batches may already be applied.
            bool blnRetVal = false;
            int i, intTargetIndex;
            int intCount = 0;
            GoodsChoseClass oGoodsChoseClone = null;

            try
            {
                for (i = 0; i < oDS.Tables[0].Rows.Count; i++)
                {
                    // 如果该批次被选中
                    if (int.Parse(oDS.Tables[0].Rows[i]["is_checked"].ToString()) == 1)
                    {
                        // intCount counts checked rows only, so unchecked rows between them leave
                        // no gaps in the target positions.
                        intCount++;
                        // 如果是第一个选中的批次
                        if (intCount == 1)
                        {
                            // 批次位置就是商品的位置
                            intTargetIndex = intIndexOfmcolGoodsChose;
                        }
                        else
                        {
                            // 否则，计算新的批次位置
                            intTargetIndex = intIndexOfmcolGoodsChose + intCount - 1;
                            // Each batch after the first becomes a new row with its own SN.
                            // Example: the selected row at index 4 with three checked batches: the
                            // first fills row 4, the second is inserted at 5, the third at 6.
                            mintSN = mintSN + 1;
                            // 克隆商品信息
                            using (var stream = new MemoryStream())
                            {
                                // The clone is a DataContractSerializer round trip of the selected
                                // row, copying whatever GoodsChoseClass exposes to that
                                // serializer; that row already holds the first batch's values,
                                // which the lines below overwrite.
                                var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(GoodsChoseClass));
                                serializer.WriteObject(stream, mcolGoodsChose[intIndexOfmcolGoodsChose]);
                                stream.Position = 0;
                                oGoodsChoseClone = (GoodsChoseClass)serializer.ReadObject(stream);
                            }
                            oGoodsChoseClone.SN = mintSN.ToString();
                            mcolGoodsChose.Insert(intTargetIndex, oGoodsChoseClone);
                        }
                        mcolGoodsChose[intTargetIndex].BatchID = oDS.Tables[0].Rows[i]["batch_id"].ToString();
                        mcolGoodsChose[intTargetIndex].BatchNo = oDS.Tables[0].Rows[i]["batch_no"].ToString();
                        // Stock is read with the row's goods, warehouse, unit mode and batch ID,
                        // so each split row shows the stock of its own batch.
                        mcolGoodsChose[intTargetIndex].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[intTargetIndex].GoodsID, mcolGoodsChose[intTargetIndex].WarehouseID, mcolGoodsChose[intTargetIndex].UsingSmallUnit, null, null, mcolGoodsChose[intTargetIndex].BatchID);
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            // A DBNull expiration_date leaves ExpirationDate as it was, which on a
                            // clone is the value copied from the selected row, while the displayed
                            // expiry text is always replaced.
                            if (oDS.Tables[0].Rows[i]["expiration_date"] != System.DBNull.Value)
                            {
                                mcolGoodsChose[intTargetIndex].ExpirationDate = System.Convert.ToDateTime(oDS.Tables[0].Rows[i]["expiration_date"].ToString());
                            }
                            mcolGoodsChose[intTargetIndex].DisplayedExpirationDate = oDS.Tables[0].Rows[i]["displayed_expiration_date"].ToString();
                        }
                    }
                }
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }
    }
}
