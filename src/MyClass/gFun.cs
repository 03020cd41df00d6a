/*
 * Static helpers used across the WPF screens cover Excel column math, culture-aware number and
 * date text, keystroke filters for text boxes, time combo boxes, MySQL literal quoting, image
 * resizing and byte conversion, and process, service and file launching. Most helpers catch any
 * exception, show its message in a MessageBox and return a fallback value, so callers get null,
 * empty or a default instead of an exception. The only state they touch is outside this class: the
 * application resource dictionaries, which LanguageChange reorders and ReadTextFromLanguage reads,
 * and the globals in gVar. The number helpers (Thousands, RemoveNumberGroupSeparator,
 * StandardSQLNumber, IsDecimal) read the current thread culture, so their results follow the
 * user's regional settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using System.Reflection;
using System.Diagnostics;

namespace seltalor.MyClass;

internal partial class gFun
{
    /// <summary>
    /// 将Excel列名称（例如A1）转换为等效的数字索引，当第一列的索引正好为0
    /// </summary>
    /// <param name="columnName">The letter(s) referring to the Excel column, e.g. "A", "B", "Z", "AA" and so on.</param>
    /// <returns>The index (i.e. column ID) for this Excel column, starting from 0.</returns>
    public static int ExcelColumnNameToIndex(string columnName)
    {
        // Null and "" are both rejected up front, so the loop below always runs at least once.
        if (string.IsNullOrEmpty(columnName))
        {
            throw new ArgumentNullException("columnName");
        }

        // Upper-casing lets "aa" and "AA" give the same index, because each letter's value is
        // taken as its distance from 'A'.
        columnName = columnName.ToUpperInvariant();

        int sum = 0;

        for (int i = 0; i < columnName.Length; i++)
        {
            // This is base-26 with digits 1..26 and no zero. For "AA" the first pass gives
            // 0*26+1=1 and the second gives 1*26+1=27.
            sum *= 26;
            sum += (columnName[i] - 'A' + 1);
        }

        // The sum is 1-based, so subtracting one gives "A" -> 0, "Z" -> 25 and "AA" -> 26.
        return sum - 1;
    }
    public static void PlaceAbove(FrameworkElement child, FrameworkElement referenceControl, double margin = 0)
    {
        // ActualHeight is only meaningful once the child has been laid out, so nothing moves until
        // both elements are loaded.
        if (referenceControl.IsLoaded && child.IsLoaded)
        {
            double refX = Canvas.GetTop(referenceControl);
            double above = child.ActualHeight;
            // The child's bottom edge lands margin pixels above the reference's top. With the
            // reference at Top=100, a child 30 high and margin 5, the child's Top becomes 65.
            Canvas.SetTop(child, refX - above - margin);
        }
    }

    public static string GetListSeparator()
    {
        // "," is what is returned if reading the culture throws.
        string strListSeparator = ",";
        try
        {
            strListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }
        catch(Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strListSeparator;

    }

    /// <summary>
    /// Both values arrive by ref and are only overwritten on success, so on failure the caller
    /// keeps whatever it passed in.
    /// </summary>
    public static void GetDPI(ref double dpiX, ref double dpiY)
    {
        try
        {
            // A Graphics made from the zero window handle measures the screen itself, so the DPI
            // is the desktop's. The using block releases it right after.
            using (System.Drawing.Graphics areaTemp = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = areaTemp.DpiX;
                dpiY = areaTemp.DpiY;
            } 
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }
    public static void ScrollToEnd(ScrollViewer src)
    {
        try
        {
            // The scroll is queued at ContextIdle rather than run at once, so content added just
            // before the call is measured and laid out before the viewer scrolls to the end.
            src.Dispatcher.BeginInvoke(new Action(delegate ()
            {

                src.ScrollToEnd();

            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    //获取屏幕比例,一般是1.25
    public static double GetScreenScale(Window oWindow)
    {
        // 1.0 is what is returned while the window has no presentation source yet, for example
        // before it is shown.
        double dblScreenScale = 1.0;
        try
        {
            PresentationSource source = PresentationSource.FromVisual(oWindow);
            if (source != null)
            {
                // TransformToDevice maps device-independent units to pixels, so at 120 DPI M22
                // (the vertical scale) is 1.25.
                Matrix m = source.CompositionTarget.TransformToDevice;
                dblScreenScale = m.M22;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

        return dblScreenScale;
    }
    public static void SetTextBoxTooltipDuration(TextBox txt, int intMS)
    {
        // Assigning a new empty ToolTip replaces any tooltip already on the box. Only the show
        // duration, in milliseconds, is configured here.
        ToolTip oTT = new ToolTip();
        txt.ToolTip = oTT;
        ToolTipService.SetShowDuration(txt, intMS);
    }

    public static bool IsValidEmail(string email)
    {
        string pattern = @"^\S+@\S+\.\S+$";
        return Regex.IsMatch(email, pattern);
    }
    /// <summary>
    /// Walks up the visual tree one parent at a time, recursing until an ancestor of type T is
    /// found. The child itself is never tested, and reaching the root gives null.
    /// </summary>
    public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
    {
        //get parent item
        DependencyObject parentObject = VisualTreeHelper.GetParent(child);

        //we've reached the end of the tree
        if (parentObject == null)
        {
            return null;
        }

        //check if the parent matches the type we're looking for
        if (parentObject is T parent)
        {
            return parent;
        }
        else
        {
            return FindVisualParent<T>(parentObject);
        }
    }
    public static void EndProcess()
    {
        
        // Every running process with this name is killed, one after another. WaitForExit blocks
        // until each is gone before the next is handled.
        foreach (var process in Process.GetProcessesByName("seltalor"))
        {
            try
            {
                process.Kill();
                process.WaitForExit(); // 等待进程结束
            }
            catch (Exception ex)
            {
                // A process that cannot be killed is only logged to the console, and the loop goes
                // on to the remaining ones.
                Console.WriteLine("无法结束进程: " + ex.Message);
            }
        }
    }
   
    /// <summary>
    /// Shutdown returns to the caller, so the next statement still runs and starts a fresh instance
    /// from the current executable's path.
    /// </summary>
    public static void RestartSoftware()
    {
        // 终止当前应用程序
        Application.Current.Shutdown();

        // 启动当前应用程序
        Process.Start(Process.GetCurrentProcess().MainModule.FileName);
    }
    public static string GetVersion()
    {
        // The empty string is the result when the assembly version cannot be read.
        string strVersion = "";
        try
        {
            strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

        return strVersion;
    }

    public static string RemoveNewLine(string str)
    {
        string strResult = str;
        try
        {
            // Each CR and each LF is removed on its own, so "a\r\nb" becomes "ab". A null input
            // throws here, is shown, and null is returned.
            strResult = Regex.Replace(str, "[\\r\\n]", "");


        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
        return strResult;
    }
    /// <summary>
    /// 检查字串是否只有字母或数字
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool IsAllowedNumAndLetters(string text)
    {
        // Only ASCII letters and digits count, and the + needs at least one, so "" gives false and
        // "é1" gives false.
        var regex = new Regex("^[a-zA-Z0-9]+$");
        return regex.IsMatch(text);
    }

    public static bool ExistBlank(string str, bool blnShowMsg = true)
    {
        bool blnExist = false;
        try
        {
            // Only the ordinary space character counts. Tabs and other whitespace are not treated
            // as blanks.
            if (str.IndexOf(" ") == -1)
            {
                blnExist = false;
            }
            else
            {
                blnExist = true;
                if (blnShowMsg)
                {
                    // The warning text comes from the active language dictionary, and it is shown
                    // only when a blank is found and the caller allows it.
                    MessageBox.Show( ReadTextFromLanguage("10778"));
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return blnExist;
    }

    public static string EscapeSingleQuote(string str)
    {
        try
        {
            // Backslashes are doubled first so that the backslashes added before quotes are not
            // doubled again. "it's" becomes "it\'s" and "a\b" becomes "a\\b".
            str = str.Replace("\\", "\\\\").Replace("'", @"\'");
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return str;
    }


    public static string RemoveExtraChar(string str, string strSerperator = ",")
    {

        string strLastChar;
        // strOut keeps the untrimmed input, so when no trailing separator is found the original
        // string, surrounding spaces included, is returned.
        string strOut = str;
        try
        {
            if ((str != null) && (str.Length > 0))
            {
                str = str.Trim();
                // The last character of the trimmed text is compared with the separator as a
                // string, so a separator longer than one character never matches.
                strLastChar = str.Substring(str.Length - 1, 1);
                if ((strLastChar.Length > 0) && (strLastChar.Equals(strSerperator)))
                {
                    // Only one trailing separator is dropped: "a,b, " gives "a,b", while "a,,"
                    // gives "a,".
                    strOut = str.Substring(0, str.Length - 1);
                }
            }
            else
            {
                // Null and "" both come back as "".
                strOut = "";
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strOut;
    }



    /// <summary>
    /// intStartIndex is zero-based and counts rows. With 25 rows, start 20 and page size 10, the
    /// result holds rows 20 to 24.
    /// </summary>
    public static DataTable DataTablePaging(DataTable dtAll, int intStartIndex, int intPageSize)
    {
        DataTable dtPaging = null;
        try
        {
            // An empty source table, or a start index past the last row, leaves the result null
            // rather than an empty table.
            if (dtAll.Rows.Count > 0)
            {
                DataRow[] dataRows = (from d in dtAll.Rows.Cast<DataRow>().Skip(intStartIndex).Take(intPageSize)
                                      select d).ToArray();

                if (dataRows.Any())
                {
                    // CopyToDataTable builds a new table with the source schema, so changes to the
                    // page do not affect dtAll's rows.
                    dtPaging = (from d in dataRows
                                select d).CopyToDataTable();
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return dtPaging;
    }

    //取得检阅文字
    public static string ReadTextFromLanguage(string strKeyName, string strDefaultText = null)
    {
        // Lookups go through Application.Current.Resources, whose merged dictionaries
        // LanguageChange reorders, so the text follows the most recently chosen language.
        string strText = null;
        try
        {
            // A missing key gives strDefaultText (null when none is given). A resource of another
            // type makes the cast throw, which is caught and shown.
            strText = (string)Application.Current.Resources[strKeyName] ?? strDefaultText;
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strText;
    }
    //回傳電腦目前的 UTC 偏移 (小時)
    public static double GetUTCOffset()
    {
        // 0 is returned if the time zone cannot be read.
        double dblOffsetHour = 0;
        try
        {
            TimeZoneInfo zone = TimeZoneInfo.Local;
            // GetUtcOffset accounts for daylight saving, so the value is the offset in effect now.
            dblOffsetHour = zone.GetUtcOffset(DateTime.Now).TotalHours;
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return dblOffsetHour;
    }

    //获取当前语言、地区和时区
    public static string GetReginAndTimeZone()
    {
        string strRegion = "";
        string strTimeZone;
        string strLanguageRegionTimeZone = "";
        try
        {
            // RegionInfo is built from the current culture's name. A name it rejects, such as a
            // neutral culture, throws, and the method then returns "".
            RegionInfo regionInfo = new RegionInfo(CultureInfo.CurrentCulture.Name);
            strRegion = regionInfo.DisplayName;

            if (strRegion == null)
            {
                strRegion = "";
            }

            TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;
            // Both the time zone's Id and its display name are kept, so the text still identifies
            // the zone when the display name is localized.
            strTimeZone = timeZoneInfo.Id + " " + timeZoneInfo.DisplayName;

            // The result has the form "region | zoneId zoneDisplayName".
            strLanguageRegionTimeZone = strRegion + " | " + strTimeZone;

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strLanguageRegionTimeZone;
    }


    public static string GetSoftwareName()
    {
        string strSoftwareName = null;
        try
        {
            
            // The global install flag chooses which of the two fixed product names is shown.
            if(gVar.gblnIsInstalledInternationalSW)
            {
                strSoftwareName = "jalleTia System";
            }
            else
            {
                strSoftwareName = "尤力克进销存";
            }
            

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strSoftwareName;
    }

    //改变语言
    public static bool LanguageChange(int intLanguageID)
    {
        bool blnLoaded = false;
        try
        {
            string requestedCulture;
            //保存在list内存中
            var dictionaryList = new List<ResourceDictionary>();

            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                dictionaryList.Add(dictionary);

            // Each language ID maps to a pack URI of a dictionary compiled into the application,
            // and any unrecognised ID falls back to English.
            switch (intLanguageID)
            {
                case gConst.LANGUAGE_SIMPLIFIED_CHINESE:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Simplified-Chinese.xaml";
                    break;
                case gConst.LANGUAGE_HK_MACAU:
                    requestedCulture = @"pack://application:,,,/Resources/Language/zh_HK.xaml";
                    break;
                case gConst.LANGUAGE_TAIWAN:
                    requestedCulture = @"pack://application:,,,/Resources/Language/zh-TW.xaml";
                    break;
                case gConst.LANGUAGE_JAPANESE:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Japanese.xaml";
                    break;
                case gConst.LANGUAGE_INDONESIAN:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Indonesian.xaml";
                    break;
                case gConst.LANGUAGE_THAI:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Thai.xaml";
                    break;
                case gConst.LANGUAGE_VIETNAMESE:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Vietnamese.xaml";
                    break;
                case gConst.LANGUAGE_KHMER:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Khmer.xaml";
                    break;
                case gConst.LANGUAGE_GERMAN:
                    requestedCulture = @"pack://application:,,,/Resources/Language/German.xaml";
                    break;
                case gConst.LANGUAGE_FRENCH:
                    requestedCulture = @"pack://application:,,,/Resources/Language/French.xaml";
                    break;
                case gConst.LANGUAGE_PORTUGUESE_Brazil:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Portuguese-Brazil.xaml";
                    break;
                case gConst.LANGUAGE_SPANISH:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Spanish.xaml";
                    break;
                case gConst.LANGUAGE_RUSSIAN:
                    requestedCulture = @"pack://application:,,,/Resources/Language/Russian.xaml";
                    break;
                default:
                    requestedCulture = @"pack://application:,,,/Resources/Language/English.xaml";
                    break;

            }
            // => Remove from list or current resources add no work 
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            // Removing and re-adding the matching dictionary moves it to the end of
            // MergedDictionaries. WPF searches merged dictionaries from last to first, so its keys
            // then win over those of the other language files.
            Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

            // The chosen ID is stored globally for the running session and written under section
            // "LANGUAGE", key "default", so it is kept for later runs.
            gVar.gintCurLanguageID = intLanguageID;
            gVar.giniLocal.WriteInt("LANGUAGE", "default", intLanguageID);
            // Texts cached elsewhere are reloaded only after the dictionary swap, so they pick up
            // the new language.
            sysFun.LoadIDText();

            // The three entries at indexes 1 to 3 get fresh localized labels. Index 0 is left
            // unchanged, and a non-empty list must hold at least four entries.
            if (gVar.lstPriceType.Count > 0)
            {
                gVar.lstPriceType[1].text = ReadTextFromLanguage("10017");
                gVar.lstPriceType[2].text = ReadTextFromLanguage("10018");
                gVar.lstPriceType[3].text = ReadTextFromLanguage("20418");
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

        return blnLoaded;
    }


    //千分位
    public static string Thousands(decimal decValue, int intDP)
    {
        string str = null;
        try
        {
            // The value is rounded away from zero first, and "N" plus the digit count then adds
            // group separators. For 1234.565 with 2 places the result is "1,234.57" under an en-US
            // culture. A negative place count throws, is shown, and null is returned.
            str = String.Format("{0:N" + intDP.ToString() + "}", Math.Round(decValue, intDP, MidpointRounding.AwayFromZero));
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return str;
    }

    //四舍五入
    public static decimal MyRound(decimal decValue, int intDP)
    {
        // AwayFromZero turns 2.5 into 3 and -2.5 into -3, where the default banker's rounding
        // would give 2 and -2.
        return Math.Round(decValue, intDP, MidpointRounding.AwayFromZero);
    }

    public static string FormatDate(DateTime oDT)
    {
        string str = null;
        try
        {
            // The fixed pattern gives a year-month-day text whatever the user's short-date setting
            // is.
            str = String.Format("{0:yyyy-MM-dd}", oDT);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return str;
    }

    //获取当前日期和时间
    public static string GetNowDateTime()
    {
        string strDateTime = null;
        try
        {
            // Each part is zero-padded, giving "yyyy-MM-dd HH:mm:ss" with a 24-hour clock.
            string strYear = GetCurYear();
            string strMonth = String.Format("{0:D2}", DateTime.Now.Month);
            string strDay = String.Format("{0:D2}", DateTime.Now.Day);
            string strHour = String.Format("{0:D2}", DateTime.Now.Hour);
            string strMinute = String.Format("{0:D2}", DateTime.Now.Minute);
            string strSecond = String.Format("{0:D2}", DateTime.Now.Second);
            strDateTime = strYear + "-" + strMonth + "-" + strDay + " " + strHour + ":" + strMinute + ":" + strSecond;
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strDateTime;
    }

    public static string FormatDateTime(DateTime oDT, bool blnGetEndOfDay = false, bool blnSetTimeToZero = false)
    {
        string str = null;
        try
        {
            string strFormat;
            // The end-of-day option is checked first, so it wins when both flags are true.
            if (blnGetEndOfDay)
            {
                // The digits in this pattern are literal text, so any time of oDT becomes
                // 23:59:59. The ':' is still the culture's time separator.
                strFormat = "{0:yyyy-MM-dd 23:59:59}";
            }
            else if (blnSetTimeToZero)
            {
                strFormat = "{0:yyyy-MM-dd 00:00:00}";
            }
            else
            {
                strFormat = "{0:yyyy-MM-dd HH:mm:ss}";
            }
            str = String.Format(strFormat, oDT);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return str;
    }



    //判断是否时间型
    public static bool IsDate(string strDate)
    {
        try
        {
            // DateTime.Parse follows the current culture, so "03/04/2020" may be accepted under
            // one region's settings and read differently under another. Null throws and gives
            // false.
            DateTime.Parse(strDate);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static DateTime StrToDate(string str)
    {

        // Parsing uses the current culture. Convert.ToDateTime returns DateTime.MinValue for null
        // and throws on text it cannot parse.
        return Convert.ToDateTime(str);

    }

    //以当前系统的区域格式显示短日期时间(在窗体上显示检索用)
    public static string FoarmatDateTimeWithSysFormat(string strDateTime)
    {
        string strTempResult = strDateTime;
        try
        {
            // Null and "" are handed back unchanged.
            if ((strDateTime != null) && (strDateTime.Length > 0))
            {
                DateTime dt = StrToDate(strDateTime);
                //將格式轉為系統預設區域格式。
                strTempResult = dt.ToShortDateString() + " " + dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00") + ":" + dt.Second.ToString("00");
            }
        }
        catch (Exception ex)
        {
            // When the text cannot be parsed, the message is shown and the original text is
            // returned.
            MessageBox.Show( ex.Message);
        }
        return strTempResult;
    }
    //以当前系统的区域格式显示短日期
    public static string FoarmatDateWithSysFormat(string strDate)
    {
        string strTempResult = strDate;
        try
        {
            if ((strDate != null) && (strDate.Length > 0))
            {
                DateTime dt = StrToDate(strDate);
                //將格式轉為系統預設區域格式。
                strTempResult = dt.ToShortDateString();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);

        }
        return strTempResult;
    }

    public static DateTime StrToDateTime(string str)
    {
        return Convert.ToDateTime(str);
    }

    public static string GetShortDatePattern()
    {
        // A newly constructed DateTimeFormatInfo carries invariant-culture settings, so this
        // returns the invariant pattern "MM/dd/yyyy" whatever the user's region is.
        var dateTimeFormatInfo = new System.Globalization.DateTimeFormatInfo();
        return dateTimeFormatInfo.ShortDatePattern;
    }

    //取得当年
    public static string GetCurYear()
    {
        string strTempResult = null;
        try
        {
            // D4 pads the year to four digits.
            strTempResult = String.Format("{0:D4}", DateTime.Now.Year);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);

        }
        return strTempResult;
    }

    public static string GetCurTimeStr(bool blnIncludeTime = true, bool blnIncludedMS = false)
    {
        string strResult = null;
        try
        {
            string strYear = GetCurYear();
            string strMonth = String.Format("{0:D2}", DateTime.Now.Month);
            string strDay = String.Format("{0:D2}", DateTime.Now.Day);
            string strHour = String.Format("{0:D2}", DateTime.Now.Hour);
            string strMinute = String.Format("{0:D2}", DateTime.Now.Minute);
            string strSecond = String.Format("{0:D2}", DateTime.Now.Second);
            string strMS = String.Format("{0:D3}", DateTime.Now.Millisecond);
            // The result is a compact stamp: 8 characters (yyyyMMdd), 14 with the time (HHmmss),
            // 17 with milliseconds as well. Milliseconds without the time give 11.
            strResult = strYear + strMonth + strDay;
            if (blnIncludeTime)
            {
                strResult += strHour + strMinute + strSecond;
            }
            if (blnIncludedMS)
            {
                strResult += strMS;
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);

        }
        return strResult;
    }

    //字串切割法。
    public static string SeparateStr(string strOriginal, int intIndexOfStr, char charSeparator = '-')
    {
        string strResult = null;
        if (strOriginal == null)
        {
            return null;
        }
        // Empty pieces are kept, so "A--B" splits into "A", "" and "B".
        string[] strSplit = strOriginal.Split(charSeparator);
        // An index past the last piece gives null: "A-B-C" with 1 gives "B", and with 3 gives
        // null. A negative index is not checked here, and the array access below throws to the
        // caller.
        if (intIndexOfStr > (strSplit.Length - 1))
        {
            return null;
        }
        else
        {
            strResult = strSplit[intIndexOfStr];
        }
        return strResult;
    }

    //加单引号
    public static string SngQuote(string str)
    {
        // Produces a single-quoted literal with backslash escaping, so O'Neil becomes 'O\'Neil'. A
        // null input throws.
        return "'" + str.Replace("\\", "\\\\").Replace("'", @"\'") + "'";
    }

    //去掉数字中的分组符号(只做千分位)
    public static string RemoveNumberGroupSeparator(string strNumber)
    {
        string strGroupSeparator;
        string strTempResult = null;
        try
        {
            // The separator comes from the current thread culture, so "1,234" loses its comma
            // under en-US and "1.234" loses its dot under de-DE.
            strGroupSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator;
            // A null, empty or all-whitespace input gives null.
            if ((strNumber != null) && (strNumber.Trim().Length > 0))
            {
                strTempResult = strNumber.Replace(strGroupSeparator, string.Empty);

            }
            else
            {
                strTempResult = null;
            }


        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

        return strTempResult;

    }

    public static bool IsNullOrEmpty(string str)
    {
        bool blnResult = false;
        try
        {
            // Null and whitespace-only strings both count as empty, unlike string.IsNullOrEmpty,
            // which treats "  " as not empty.
            if(str == null)
            {
                return true;
            }
            if (str.Trim().Length <= 0)
            {
                return true;
            }
            
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

        return blnResult;
    }

    public static void RemoveNumberGroupSeparatorOnTextBox(object sender)
    {
        try
        {
            (sender as TextBox).Text = RemoveNumberGroupSeparator((sender as TextBox).Text);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    public static void ShowNumberGroupSeparatorOnTextBox(object sender, int intDP)
    {
        try
        {
            // Only text that IsDecimal accepts is reformatted, so a partly typed or invalid value
            // is left as it is.
            if ((sender as TextBox).Text.Trim().Length > 0 && gFun.IsDecimal((sender as TextBox).Text.Trim()))
            {
                (sender as TextBox).Text = gFun.Thousands(Decimal.Parse((sender as TextBox).Text), intDP);
            }


        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
    }



    //获取MySQL的区域格式参数
    public static string GetMySQLLocale()
    {
        // This value is what is returned only when reading the culture throws.
        string strLocale = "en_US";
        try
        {
            string strNumberDecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string strNumberGroupSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator;
            // Decimal "," with group "." maps to German formatting.
            if (strNumberDecimalSeparator.Equals(",") && strNumberGroupSeparator.Equals("."))
            {
                strLocale = SngQuote("de_DE");

            }
            else if (strNumberDecimalSeparator.Equals(",") && strNumberGroupSeparator.Length == 1 && strNumberGroupSeparator.Trim().Length == 0)
            {
                strLocale = SngQuote("ru_RU");

            }
            else if (strNumberDecimalSeparator.Equals(",") && strNumberGroupSeparator.Length == 0)
            {
                strLocale = SngQuote("es_ES");

            }
            else if (strNumberDecimalSeparator.Equals(".") && strNumberGroupSeparator.Equals("'"))
            {
                strLocale = SngQuote("de_CH");

            }
            else
            {
                strLocale = SngQuote("en_US");
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strLocale;
    }



    //New SQL like 給檢阅用的 MY SQL查詢
    public static string SqlLike(string str)
    {
        // Escapes the value like SngQuote and wraps it in % wildcards, so the LIKE clause matches
        // the text anywhere in the column.
        return "'%" + str.Replace("\\", "\\\\").Replace("'", @"\'") + "%'";
    }

    //取得所選TreeViewItem的父TreeViewItem
    public static TreeViewItem GetParentTreeViewItem(TreeViewItem oSelectedItem)
    {
        // This relies on the TreeViewItem template: an item's visual parent is a
        // VirtualizingStackPanel inside an ItemsPresenter whose templated parent is the owning
        // TreeViewItem. For a top-level item that owner is the TreeView, so the cast yields null.
        // A different panel makes the chain throw.
        return ((VisualTreeHelper.GetParent(oSelectedItem) as VirtualizingStackPanel).TemplatedParent as ItemsPresenter).TemplatedParent as TreeViewItem;
    }

    //参数2是原图路径
    public static byte[] GetPicData(System.Drawing.Image oImgFromFile, string strPicDir, bool blnGetBigPic)
    {

        byte[] byPic = null;
        int intWidth = 0;
        int intHeight = 0;
        int intRealWidth;
        int intRealHeight;
        int intPicSize;
        float dblRatio;
        System.Drawing.Bitmap oBitmap = null;
        System.Drawing.Graphics oGraphics = null;
        MemoryStream ms = null;
        FileStream fileOne = null;
        BinaryReader brOne = null;

        bool blnWidthIsLonger = false;
        bool blnHeightIsLonger = false;
        try
        {
            // strPicDir must be the file oImgFromFile was loaded from, because small images are
            // returned as that file's raw bytes rather than re-encoded.
            intRealWidth = oImgFromFile.Width;
            intRealHeight = oImgFromFile.Height;
            //最大長寬
            if (blnGetBigPic)
            {
                intPicSize = gConst.MAX_BIG_PIC_DIMENSION;
            }
            else
            {
                intPicSize = gConst.MAX_SMALL_PIC_DIMENSION;
            }

            // Only images exceeding the limit on some side are scaled. The longer side is set to
            // the limit and the other keeps the aspect ratio, truncated by the int cast.
            if ((intRealWidth > intPicSize) || (intRealHeight > intPicSize))
            {
                if (intRealWidth > intRealHeight)
                {
                    blnWidthIsLonger = true;
                    intWidth = intPicSize;
                    // With a limit of 800, a 1600x1200 image gets ratio 0.5 and becomes 800x600.
                    dblRatio = ((float)intPicSize / (float)intRealWidth);
                    intHeight = (int)(intRealHeight * dblRatio);
                }
                else
                {
                    // A square image also takes this branch, so both sides become the limit.
                    blnHeightIsLonger = true;
                    intHeight = intPicSize;
                    dblRatio = ((float)intPicSize / (float)intRealHeight);
                    intWidth = (int)(intRealWidth * dblRatio);
                }
            }

            if (blnWidthIsLonger || blnHeightIsLonger)
            {
                // The scaled copy is drawn with bicubic interpolation and saved as JPEG, so any
                // transparency in the source is lost.
                oBitmap = new System.Drawing.Bitmap(intWidth, intHeight);
                oGraphics = System.Drawing.Graphics.FromImage(oBitmap);
                oGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                oGraphics.DrawImage(oImgFromFile, 0, 0, intWidth, intHeight);
                // Each object is disposed and nulled as soon as it is no longer needed, so the
                // finally block only releases what an exception left behind.
                oGraphics.Dispose();
                oGraphics = null;

                ms = new MemoryStream();
                oBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                byPic = ms.ToArray();
                ms.Dispose();
                ms = null;
                oBitmap.Dispose();
                oBitmap = null;
            }
            else
            {
                // FileShare.ReadWrite allows the read even when another handle has the file open
                // for writing.
                fileOne = new FileStream(strPicDir, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byPic = new byte[fileOne.Length];
                brOne = new BinaryReader(fileOne);
                byPic = brOne.ReadBytes(Convert.ToInt32(fileOne.Length));
                fileOne.Close();
                fileOne = null;
                brOne.Close();
                brOne = null;
            }



        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        finally
        {
            // These checks release only what the try block did not already release and null out,
            // so nothing is disposed twice.
            if (oGraphics != null)
            {
                oGraphics.Dispose();
                oGraphics = null;
            }
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
            if (oBitmap != null)
            {
                oBitmap.Dispose();
                oBitmap = null;
            }

            if (fileOne != null)
            {
                fileOne.Close();
                fileOne.Dispose();
                fileOne = null;
            }

            if (brOne != null)
            {
                brOne.Close();
                brOne.Dispose();
            }
        }

        return byPic;
    }
    //参数2是原图路径
    public static byte[] GetLogoData(System.Drawing.Image oImgFromFile, string strPicDir)
    {
        byte[] byPic = null;
        int intWidth = 0;
        int intHeight = 0;
        int intRealWidth;
        int intRealHeight;
        int intPicSize;
        float dblRatio;
        System.Drawing.Bitmap oBitmap = null;
        System.Drawing.Graphics oGraphics = null;
        MemoryStream ms = null;
        FileStream fileOne = null;
        BinaryReader brOne = null;

        bool blnHeightIsLonger = false;
        try
        {
            intRealWidth = oImgFromFile.Width;
            intRealHeight = oImgFromFile.Height;
            //最大長寬
            intPicSize = gConst.MAX_LOGO_HEIGHT;




            // Only the height is limited. A logo with a height at or under the limit is returned
            // as its original file bytes, whatever its width.
            if (intRealHeight > intPicSize)
            {
                //指定长度，等比例缩放宽度
                blnHeightIsLonger = true;
                intHeight = intPicSize;
                dblRatio = ((float)intHeight / (float)intRealHeight);
                // With a limit of 100, a 400x200 logo gets ratio 0.5 and becomes 200x100.
                intWidth = (int)(intRealWidth * dblRatio);

            }

            if (blnHeightIsLonger)
            {
                oBitmap = new System.Drawing.Bitmap(intWidth, intHeight);
                oGraphics = System.Drawing.Graphics.FromImage(oBitmap);
                oGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                oGraphics.DrawImage(oImgFromFile, 0, 0, intWidth, intHeight);
                oGraphics.Dispose();
                oGraphics = null;

                ms = new MemoryStream();
                // PNG is used here, unlike GetPicData, so the logo keeps its alpha channel.
                oBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                byPic = ms.ToArray();
                ms.Dispose();
                ms = null;
                oBitmap.Dispose();
                oBitmap = null;
            }
            else
            {
                fileOne = new FileStream(strPicDir, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byPic = new byte[fileOne.Length];
                brOne = new BinaryReader(fileOne);
                byPic = brOne.ReadBytes(Convert.ToInt32(fileOne.Length));
                fileOne.Close();
                fileOne = null;
                brOne.Close();
                brOne = null;
            }



        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        finally
        {
            if (oGraphics != null)
            {
                oGraphics.Dispose();
                oGraphics = null;
            }
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
            if (oBitmap != null)
            {
                oBitmap.Dispose();
                oBitmap = null;
            }

            if (fileOne != null)
            {
                fileOne.Close();
                fileOne.Dispose();
                fileOne = null;
            }

            if (brOne != null)
            {
                brOne.Close();
                brOne.Dispose();
            }
        }

        return byPic;
    }

    public static void ShowPicFromByteArray(System.Windows.Controls.Image oImg, byte[] byteArray)
    {
        MemoryStream ms = null;
        BitmapImage oBmpImg = null;
        try
        {
            // The MemoryStream becomes the image's StreamSource and is not disposed here, because
            // with the default cache option the image may still read from it later.
            ms = new MemoryStream(byteArray);
            oBmpImg = new BitmapImage();
            oBmpImg.BeginInit();
            oBmpImg.StreamSource = ms;
            oBmpImg.EndInit();
            oImg.Source = oBmpImg;
        }
        catch
        {

        }
    }

    //wpf image 转 byte[]
    public static Byte[] BitmapImageToByteArray(BitmapImage oBmpImg)
    {
        byte[] byBytes = null;
        try
        {
            Stream stream = oBmpImg.StreamSource;
            // Only images created from a stream have a StreamSource. Images loaded from a Uri give
            // null here.
            if (stream != null && stream.Length > 0)
            {
                // The stream is rewound because decoding has already moved its position.
                stream.Position = 0;
                // Disposing the BinaryReader also closes the image's own StreamSource, so it
                // cannot be read again afterwards.
                using (BinaryReader br = new BinaryReader(stream))
                {
                    byBytes = br.ReadBytes((int)stream.Length);
                }
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return byBytes;
    }



    //wpf image 转 System.Drawing.Bitmap
    public static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
    {
        using (MemoryStream outStream = new MemoryStream())
        {
            // The image is encoded to BMP in memory so that GDI+ can load it.
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);

            // A GDI+ Bitmap loaded from a stream depends on that stream, so it is copied into a
            // second Bitmap before outStream is disposed at the end of the using block.
            return new System.Drawing.Bitmap(new System.Drawing.Bitmap(outStream));
        }
    }

    //System.Drawing.Bitmap 转 byte[]
    public static byte[] BitmapToByteArray(System.Drawing.Bitmap oBitmap)
    {
        byte[] byteRe = null;
        try
        {
            MemoryStream stream = new MemoryStream();
            // Always encoded as JPEG, whatever the bitmap's original format, so alpha is dropped.
            oBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);

            byteRe = stream.ToArray();

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

        return byteRe;
    }

    public static bool IsInt(string str)
    {
        bool blnIsInt = false;
        try
        {
            if (str != null)
            {
                str = str.Trim();
            }
            // Only digits are allowed, with no sign or separator. Because of *, "" and
            // whitespace-only input also match. A null input throws in IsMatch and gives false.
            string pattern = @"^\d*$";
            blnIsInt = Regex.IsMatch(str, pattern);
        }
        catch
        {

        }
        return blnIsInt;
    }

    //匹配SQL可用的数字。
    public static string StandardSQLNumber(string strNumber)
    {
        try
        {
            // Null is turned into "".
            if (strNumber == null)
            {
                strNumber = "";
                return strNumber;
            }
            //去掉千分位
            strNumber = strNumber.Replace(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator, "");

            //若非数字使用的小数点，则换成数字使用的小数点
            if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".")
            {
                strNumber = strNumber.Replace(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }

            // Plain spaces are removed as well, for input typed with spaces between digit groups.
            if (strNumber.Contains(" "))
            {
                strNumber = strNumber.Replace(" ", "");
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return strNumber;
    }

    /// <summary>
    /// A return of true means the key should be blocked. Tab is always let through so focus can
    /// move.
    /// </summary>
    public static bool AllowTextBoxDecimal(object sender, System.Windows.Input.KeyEventArgs e, int intDP, bool blnAllowMinus = false)
    {
        bool blnIsBlock = false;
        bool blnIsValidDot = false; //判断是否小数点
        try
        {

            if (e.Key == System.Windows.Input.Key.Tab)
            {
                return false;
            }

            //------- KeyPre 數字在小鍵盤/A-Z英文按鍵上 -------
            //小数点,且不能重复输入
            if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                if ((e.Key == Key.Decimal) || (e.Key == Key.OemPeriod))
                {
                    blnIsValidDot = true;
                }
            }
            else if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                if (e.Key == Key.OemComma)
                {
                    blnIsValidDot = true;
                }
            }


            if (blnIsValidDot)
            {
                // A second decimal separator is blocked, and so is the first one when intDP is 0.
                if (((TextBox)sender).Text.Contains(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator))//判断是否已经输入小数点
                {
                    return true;
                }
                if (intDP == 0)//若小数点为0位，不允许输入小数点。
                {
                    return true;
                }
                return false;
            }
            //負號，不能重複輸入
            if (blnAllowMinus)
            {
                // When minus is allowed, only the first minus is let through, wherever the caret
                // is. A further minus is blocked.
                if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                {
                    if (((TextBox)sender).Text.Contains("-"))
                    {
                        if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                        {
                            blnIsBlock = true;
                            return blnIsBlock;
                        }
                    }
                    else
                    {
                        blnIsBlock = false;
                        return blnIsBlock;
                    }

                }
            }
            if (((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9) || ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9))
            {
                //取得敲击键值，0~9
                //输入数字时，判断小数点出现位置，若超过位数时限制输入
                var strTempNumber = e.Key.ToString().Substring(e.Key.ToString().Length - 1, e.Key.ToString().Length - (e.Key.ToString().Length - 1));
                if (((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9) || ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9))
                {
                    var textBox = sender as System.Windows.Controls.TextBox;
                    int intSelectionStart = textBox.SelectionStart;
                    int intSelectionEnd = textBox.SelectionStart + textBox.SelectionLength;
                    string[] strArrayCharAfterDot;
                    // The text is rebuilt as it would look after the digit replaces the current
                    // selection, then split on the decimal separator. With intDP 2, typing 4 at
                    // the end of "1.23" gives "1.234", whose 3 decimals get it blocked.
                    strArrayCharAfterDot = (textBox.Text.Substring(0, intSelectionStart) + strTempNumber + textBox.Text.Substring(intSelectionEnd)).Split(Convert.ToChar(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator));
                    if (strArrayCharAfterDot.Length > 1)
                    {
                        if ((strArrayCharAfterDot[1].Length > intDP) || (strArrayCharAfterDot.Length > 2))
                        {
                            blnIsBlock = true;
                            return blnIsBlock;
                        }
                    }

                }
                else
                {
                    blnIsBlock = true;
                    return blnIsBlock;
                }
            }
            else
            {
                // Every key not handled above, including editing and arrow keys, is reported as
                // blocked.
                blnIsBlock = true;
                return blnIsBlock;
            }

            //敲击字母键或空格
            if ((((int)e.Key >= (int)Key.A) && ((int)e.Key <= (int)Key.Z)) || (e.Key == Key.Space))
            {
                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return blnIsBlock;
    }

    public static bool AllowTextBoxLettersOnly(object sender, System.Windows.Input.KeyEventArgs e)
    {
        bool blnIsBlock = false;
        try
        {

            if (e.Key == System.Windows.Input.Key.Tab)
            {
                return false;
            }

            // Any A-Z key is allowed, whether or not Shift is held. Every other key except Tab is
            // blocked.
            if (((int)e.Key >= (int)Key.A) && ((int)e.Key <= (int)Key.Z))
            {
                blnIsBlock = false;
            }
            else
            {
                blnIsBlock = true;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return blnIsBlock;
    }

    public static void cboLoadTime(System.Windows.Controls.ComboBox cboHour, System.Windows.Controls.ComboBox cboMinute, System.Windows.Controls.ComboBox cboSecond, bool blnShowCurTime = true)
    {
        try
        {
            // Items are plain zero-padded strings ("00".."23", "00".."59"). Setting SelectedValue
            // to the same kind of string selects the matching item.
            cboHour.Items.Clear();
            for (int i = 0; i <= 23; i++)
            {
                cboHour.Items.Add((String.Format("{0:D2}", i)));
            }

            cboMinute.Items.Clear();
            for (int i = 0; i <= 59; i++)
            {
                cboMinute.Items.Add((String.Format("{0:D2}", i)));
            }

            cboSecond.Items.Clear();
            for (int i = 0; i <= 59; i++)
            {
                cboSecond.Items.Add((String.Format("{0:D2}", i)));
            }

            if (blnShowCurTime)
            {
                cboHour.SelectedValue = String.Format("{0:D2}", DateTime.Now.Hour);
                cboMinute.SelectedValue = String.Format("{0:D2}", DateTime.Now.Minute);
                cboSecond.SelectedValue = String.Format("{0:D2}", DateTime.Now.Second);
            }


        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    public static void ShowTime(System.Windows.Controls.ComboBox cboHour, System.Windows.Controls.ComboBox cboMinute, System.Windows.Controls.ComboBox cboSecond, DateTime oDT)
    {
        try
        {
            // The combos must already hold the zero-padded items from cboLoadTime or the cboLoad
            // helpers, or no item matches and nothing is selected.
            cboHour.SelectedValue = String.Format("{0:D2}", oDT.Hour);
            cboMinute.SelectedValue = String.Format("{0:D2}", oDT.Minute);
            cboSecond.SelectedValue = String.Format("{0:D2}", oDT.Second);
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    public static void cboLoadHour(System.Windows.Controls.ComboBox cbo, bool blnShowCurHour = true)
    {
        try
        {
            // The list is cleared first, so calling this again does not duplicate the entries.
            cbo.Items.Clear();
            for (int i = 0; i <= 23; i++)
            {
                cbo.Items.Add((String.Format("{0:D2}", i)));
            }

            if (blnShowCurHour)
            {
                cbo.SelectedValue = String.Format("{0:D2}", DateTime.Now.Hour);
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }
    public static void cboLoadMinute(System.Windows.Controls.ComboBox cbo, bool blnShowCurMinute = true)
    {
        try
        {
            cbo.Items.Clear();
            for (int i = 0; i <= 59; i++)
            {
                cbo.Items.Add((String.Format("{0:D2}", i)));
            }

            if (blnShowCurMinute)
            {
                cbo.SelectedValue = String.Format("{0:D2}", DateTime.Now.Minute);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }
    public static void cboLoadSecond(System.Windows.Controls.ComboBox cbo, bool blnShowCurSecond = true)
    {
        try
        {
            cbo.Items.Clear();
            for (int i = 0; i <= 59; i++)
            {
                cbo.Items.Add((String.Format("{0:D2}", i)));
            }

            if (blnShowCurSecond)
            {
                cbo.SelectedValue = String.Format("{0:D2}", DateTime.Now.Second);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    public static bool IsDecimal(string str)
    {
        bool blnRe = false;
        try
        {
            // Decimal.Parse uses the current culture and accepts surrounding spaces, a sign and
            // group separators, so "1,234.5" passes under en-US. Null and overflowing values give
            // false.
            Decimal.Parse(str);
            blnRe = true;
        }
        catch
        {
            blnRe = false;
        }
        return blnRe;
    }


    public static void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        var textBox = sender as System.Windows.Controls.TextBox;

        Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
        // The text is checked as it would be after inserting the input at the caret; any selection
        // is not taken into account. "12" plus "." gives "12.", which passes, while "1.2" plus "."
        // is rejected. The decimal point is always ".", whatever the culture.
        e.Handled = !regex.IsMatch((textBox).Text.Insert(textBox.SelectionStart, e.Text));

        // After the check, leading and trailing spaces are removed from the current text.
        textBox.Text = textBox.Text.Trim();


    }



    public static void TextBoxFloatOnly(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        try
        {
            // Only the typed text itself is matched, not the resulting box content, so digits and
            // "." pass while signs and letters are rejected.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text))
            {
                // A second "." is blocked when the box already holds one.
                if (((e.Text == ".") && ((TextBox)sender).Text.Contains(e.Text)))//判断是否已经输入小数点
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

    //启动服务
    public static bool StartService(string strServiceName, int intTimeoutMilliseconds)
    {
        bool blnSucess = false;
        ServiceController service = new ServiceController(strServiceName);
        try
        {
            TimeSpan timeout = TimeSpan.FromMilliseconds(intTimeoutMilliseconds);
            // Start throws if the service is already running or cannot be started. WaitForStatus
            // throws when the timeout passes first. In both cases the message is shown and false
            // is returned.
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            blnSucess = true;
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }
        return blnSucess;
    }

    //開啟檔案
    public static void OpenFile(string strFilePath)
    {
        try
        {
            // A missing file gives a localized message followed by the path, and nothing is
            // launched.
            if (System.IO.File.Exists(strFilePath) == false)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("11850") + "\n" + strFilePath);
                return;
            }


            //--------------- Declare and instantiate a new process component. ---------------
            Process process = new Process();

            //--------------- Set filename.  ---------------
            process.StartInfo = new ProcessStartInfo
            {
                FileName = strFilePath,
                UseShellExecute = true
            };

            //--------------- Start a process. ---------------
            process.Start();
        }
        catch (Exception ex)
        {
            MessageBox.Show( ex.Message);
        }

    }

}
