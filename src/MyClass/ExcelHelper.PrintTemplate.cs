/*
 * Finds and opens the Excel print template for a document type in the current interface language.
 * The language picks a template folder name and the message ID picks a file name.
 * OpenPrintTemplate makes sure a local copy of the template exists, copying it from the shipped
 * Resources folder when it is missing. It then saves a timestamped backup of that copy and opens
 * it in a visible Excel instance. Each method catches its own exceptions and shows them in a
 * message box, so callers only see a null or false result.
 */
#region

using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Timers;
using System.Windows.Threading;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System.Resources;
using System.Windows.Controls;
using Point = System.Windows.Point;
using System.Runtime.InteropServices;
using Image = System.Drawing.Image;



#endregion
namespace seltalor.MyClass
{
    partial class ExcelHelper
    {

        /// <summary>
        /// Simplified Chinese maps to "PrintTemplate", ID 777 maps to the traditional Chinese
        /// folder, and every other language falls back to the English folder. Null is returned only
        /// when an exception is caught.
        /// </summary>
        public static string GetPrintTemplateFolderName()
        {
            string strResult = null;
            try
            {
                if (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE)
                {
                    strResult = "PrintTemplate";

                }
                else if (gVar.gintCurLanguageID == 777)
                {
                    strResult = "PrintTemplateTraditionalChinese";
                }
                else
                {
                    strResult = "PrintTemplateEnglish";

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// Unlisted message IDs fall through to default and return null, so callers need to check
        /// for null before building a path from the result.
        /// </summary>
        public static string GetPrintTemplateName(int intMsgID)
        {
            string strResult = null;
            try
            {

                switch (intMsgID)
                {
                    case gConst.MSG_ID_QTN:
                        strResult = gConst.PRINT_TEMPLATE_QUOTATION;
                        break;
                    case gConst.MSG_ID_SB:
                        strResult = "bill_of_sale.xlsx";
                        break;
                    case gConst.MSG_ID_SO:
                        strResult = gConst.PRINT_TEMPLATE_SALES_ORDER;
                        break;
                    case gConst.MSG_ID_PO:
                        strResult = "purchase_order.xlsx";
                        break; ;
                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                        strResult = "warehouse_receipt.xlsx";
                        break;
                    case Const.MSG_ID_CUSTOMER_STATEMENT:
                        strResult = gConst.PRINT_TEMPLATE_CUSTOMER_STATEMENT;
                        break;
                    case gConst.MSG_ID_SUPPLIER_STATEMENT:
                        strResult = gConst.PRINT_TEMPLATE_SUPPLIER_STATEMENT;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        /// <summary>
        /// For English, this ensures that &lt;BaseDirectory&gt;Local\ and then
        /// &lt;BaseDirectory&gt;Local\PrintTemplateEnglish\ exist. Folders that already exist are
        /// left as they are.
        /// </summary>
        public static void CheckAndCreateLocalFolder()
        {
            string strLocalFolder = null;
            try
            {
                strLocalFolder = AppDomain.CurrentDomain.BaseDirectory + "Local\\";
                if (!Directory.Exists(strLocalFolder))//如果不存在就创建file文件夹＊/             　　                　　
                {
                    Directory.CreateDirectory(strLocalFolder);
                }

                strLocalFolder = strLocalFolder + GetPrintTemplateFolderName() + "\\";
                if (!Directory.Exists(strLocalFolder))//如果不存在就创建file文件夹＊/             　　                　　
                {
                    Directory.CreateDirectory(strLocalFolder);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static bool OpenPrintTemplate(string strTemplateFileName)
        {
            Excel.Application xlApp = null;
            bool blnSuccess = false;
            try
            {
                // Creates the language folder that receives the File.Copy below.
                CheckAndCreateLocalFolder();
                string strLocalFolder = null;
                string strLocalTemplateFile = null;
                strLocalFolder = AppDomain.CurrentDomain.BaseDirectory + "Local\\";
                string strLocalTemplateType;
                // Repeats the mapping in GetPrintTemplateFolderName. The two must stay in step so
                // that the template, the backup and the folder created above all sit under the
                // same language folder.
                if (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE)
                {
                    strLocalTemplateType = "PrintTemplate";
                }
                else if (gVar.gintCurLanguageID == 777)
                {
                    strLocalTemplateType = "PrintTemplateTraditionalChinese";
                }
                else
                {
                    strLocalTemplateType = "PrintTemplateEnglish";
                }
                // Backups sit in a Backup folder under the language folder.
                // Directory.CreateDirectory also creates any missing parent folders.
                strLocalFolder = strLocalFolder + strLocalTemplateType + "\\Backup\\";
                if (!Directory.Exists(strLocalFolder))//如果不存在就创建file文件夹＊/             　　                　　
                {
                    Directory.CreateDirectory(strLocalFolder);

                }
                strLocalTemplateFile = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + strLocalTemplateType + "\\" + strTemplateFileName;
                // An existing local copy is used as it is, so edits made to it persist. The
                // shipped copy is copied only when no local file exists yet.
                if (!File.Exists(strLocalTemplateFile))
                {
                    string strShippedTemplateFile = AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + strLocalTemplateType + "\\" + strTemplateFileName;
                    if (!File.Exists(strShippedTemplateFile))
                    {
                        // Shows language text 30104 followed by the template name, then returns
                        // false before Excel is started.
                        MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strTemplateFileName);
                        return false;
                    }
                    else
                    {
                        File.Copy(strShippedTemplateFile, strLocalTemplateFile, true);
                    }
                }
                //backup
                string strTimeStr = gFun.GetCurTimeStr(true);
                // Removes the text from the last dot onward, appends the timestamp and adds
                // ".xlsx". For example, "purchase_order.xlsx" with timestamp T becomes
                // "purchase_orderT.xlsx". A name without a dot makes LastIndexOf return -1,
                // Substring then throws, and the catch block reports the error.
                string strLocalFileName = strTemplateFileName.Substring(0, strTemplateFileName.LastIndexOf(".")) + strTimeStr + ".xlsx";
                string strBackupFile = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + strLocalTemplateType + "\\Backup\\" + strLocalFileName;
                // Because the overwrite flag is true, a second call with the same timestamp
                // replaces the earlier backup.
                File.Copy(strLocalTemplateFile, strBackupFile, true);

                //open excel
                xlApp = new Microsoft.Office.Interop.Excel.Application();

                // Turns off Excel prompts, so opening the workbook does not stop to wait for the
                // user.
                xlApp.Application.DisplayAlerts = false;

                // Opens the local working copy rather than the backup, so anything saved in Excel
                // changes the template used next time.
                xlApp.Workbooks.Open(strLocalTemplateFile, Type.Missing, Type.Missing,
                   Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                   Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                   Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                xlApp.Visible = true;
                blnSuccess = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // After a success, Excel stays open for the user. Only when a failure happens
                // after Excel has started is the instance passed to KillProcess.
                if (blnSuccess == false)
                {
                    if (xlApp != null)
                        KillProcess(xlApp);
                }
            }
            return blnSuccess;
        }
    }
}
