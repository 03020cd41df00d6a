/*
 * Locates, copies and opens Excel import templates, with small Excel and file-dialog helpers
 * around that. GetImportTemplateName maps a template type and the current language to a file name.
 * DownloadExcelTemplate copies that file from the application's Resources\Template folder to a
 * path the user picks, then opens the copy in a visible Excel instance. If anything fails after
 * Excel starts, KillProcess ends the Excel process through its window handle. Errors are mostly
 * shown in message boxes rather than thrown, so callers usually see null or false instead of an
 * exception.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using System.Windows.Input;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {

        /// <summary>
        /// 替换Excel表格中单元格中指定的字符串
        /// </summary>
        /// <param name="oSheet">要进行替换操作的Excel表格</param>
        /// <param name="strOld">要进行替换的字符串</param>
        /// <param name="strNew">用于替换的新字符串</param>
        /// <param name="blnReplaceAll">是否替换所有匹配的字符串。若为true则替换所有匹配的字符串；若为false，则只替换第一次匹配的字符串。</param>
        /// <remarks>
        /// 如果不是替换所有匹配的字符串，则只替换第一次匹配的字符串；如果存在要多个要替换的字符串，可以进行多次替换操作。
        /// </remarks>
        private static void RepalceAllStrOnExcel(Worksheet oSheet, string strOld, string strNew, bool blnReplaceAll = false)
        {
            string strCellValue = "";
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                // Both strings are trimmed, so surrounding spaces in either argument are ignored.
                // An old string made only of spaces becomes empty, and the method returns without
                // touching the sheet.
                strOld = strOld.Trim();
                if (strOld.Length <= 0) return;  //如果要替换的字符串为空，则返回
                strNew = strNew.Trim();
                //在当前表格中查询指定的字符串
                Range oRange = oSheet.Cells.Find(strOld, oMissing, oMissing, oMissing, oMissing,                                    XlSearchDirection.xlNext, oMissing, oMissing, oMissing);
                // The first hit's address is kept because FindNext wraps back to the top of the
                // sheet. Normally FindNext returns null once no cell still contains strOld. When
                // strNew itself contains strOld (for example replacing "A" with "AB"), every
                // replaced cell still matches, and only this address check stops the loop.
                string strFirstAddress = oRange != null ? oRange.Address : null;
                while (oRange != null)
                {
                    // string.Replace changes every occurrence inside the one cell. blnReplaceAll
                    // therefore only decides how many cells are visited, not how many occurrences
                    // within a cell are replaced.
                    strCellValue = oRange.Value2.ToString();             //获取当前找到的单元格的值
                    strCellValue = strCellValue.Replace(strOld, strNew); //进行字符串的替换
                    oRange.Value2 = strCellValue;

                    //继续查找满足条件的下一个字符串（即表示当前的搜索结果不是最后一个搜索结果）
                    oRange = oSheet.Cells.FindNext(oRange);
                    //搜索回到第一个单元格时结束
                    if (oRange != null && oRange.Address == strFirstAddress)
                    {
                        break;
                    }
                    // With blnReplaceAll false the loop exits after the first cell, even though
                    // FindNext has already been called.
                    if (blnReplaceAll == false)
                    {
                        break;                                          //如果不全部替换，直接退出
                    }
                }
            }

            catch (Exception ex)
            {
                // The error is only shown, not rethrown, and cells replaced before the failure
                // keep their new values.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// oExcel must not be null, because Hwnd is read before the try block. The window handle is
        /// mapped to its owning process ID, and that whole process is killed. Any failure inside
        /// the try is silently ignored.
        /// </summary>
        public static void KillProcess(Microsoft.Office.Interop.Excel.Application oExcel)
        {
            int intProcessID = 0;
            //获取Excel的掌柄ID
            IntPtr ptrHwnd = new System.IntPtr(oExcel.Hwnd);
            System.Diagnostics.Process oProcess = null;
            try
            {
                //获取此掌柄ID的进程ID
                GetWindowThreadProcessId(ptrHwnd, out intProcessID);
                //一个进程ID是一个Int类型的ID，并不是句柄类型的ID
                oProcess = System.Diagnostics.Process.GetProcessById(intProcessID);
                //杀掉进程
                if (oProcess != null)
                {
                    // Kill ends Excel at once without saving open workbooks. Dispose only releases
                    // the Process object.
                    oProcess.Kill();
                    oProcess.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 在下载之前，修改表格的内部格式
        /// </summary>
        private static void ModifyTemplateBeforeDownload(int intTemplateTypeID,Microsoft.Office.Interop.Excel.Range oRange,Worksheet oSheet)
        {
        }

        /// <summary>
        /// 判断是否安装了ms officex，以及office版本
        /// </summary>
        public static bool HasInstalledMsOffice()
        {
            bool blnResult = false;
            object oExcel = null;

            try
            {
                // A null type means no COM class is registered under this ProgID, so the method
                // reports text 30200 and returns false without starting Excel.
                Type typeExcel = Type.GetTypeFromProgID("Excel.Application");
                if (typeExcel == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30200"));
                    return false;
                }
                //创建excel COM组件实例  
                //如果没有安装excel，可能会抛出异常  
                oExcel = Activator.CreateInstance(typeExcel);
                if (oExcel == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30201"));
                    return false;
                }

                //获取Excel版本  
                var versionResult = oExcel.GetType().InvokeMember("Version", System.Reflection.BindingFlags.GetProperty, null, oExcel, null);
                double dVersion = Convert.ToDouble(versionResult.ToString());
                // A version of zero is treated like a failed instance creation and reports the
                // same text, 30201.
                if (dVersion == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30201"));
                    return false;
                }
                //Office2003为11.0  
                //Office2007为12.0  
                //Office2010为14.0  
                //安装了Office2003以上版本 
                if (dVersion >= 11)
                {
                    blnResult = true;
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30202"));
                    return false;
                }

            }
            catch (Exception ex)
            {
                // blnResult is still false here, so any exception ends with a message box and a
                // false result.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //释放资源  
                oExcel = null;
                // The finally block also runs on the early returns above. Dropping the reference
                // and forcing a collection lets the runtime release its COM wrapper.
                GC.Collect();
            }
            return blnResult;
        }


        /// <summary>
        /// Returns only a file name, not a path. An unknown type ID shows text 30203 and returns
        /// null, and an exception also leads to null.
        /// </summary>
        public static string GetImportTemplateName(int intTemplateImportTypeID)
        {
            string strTemplateName = null;
            try
            {

                // Language id 0 selects the Chinese file names and any other id selects the
                // English ones. Both branches accept ids 1 to 5.
                if (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE)
                {
                    switch (intTemplateImportTypeID)
                    {
                        //客户导入模板
                        case gConst.TEMPLATE_IMPORT_CUSTOMER:
                            strTemplateName = "客户导入模板.xlsx";
                            break;
                        //供应商导入模板  
                        case gConst.TEMPLATE_IMPORT_SUPPLIER:
                            strTemplateName = "供应商导入模板.xlsx";
                            break;
                        //客户专属价导入
                        case gConst.TEMPLATE_IMPORT_PERSONALISED_PRICE:
                            strTemplateName = "客户专属价导入模板.xlsx";
                            break;
                        //商品导入模板
                        case gConst.TEMPLATE_IMPORT_ITEMS:
                            strTemplateName = "商品资料导入模板.xlsx";
                            break;
                        case gConst.TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT:
                            // Inventory adjustment is the one type whose name comes from a gConst
                            // value rather than a literal, and it is the same in both languages.
                            strTemplateName = gConst.PRINT_TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT;
                            break;

                        default:
                            MessageBox.Show(gFun.ReadTextFromLanguage("30203"));
                            return null;
                    }
                }
                else
                {
                    switch (intTemplateImportTypeID)
                    {
                        //客户导入模板
                        case gConst.TEMPLATE_IMPORT_CUSTOMER:
                            strTemplateName = "template_customer_import.xlsx";
                            break;
                        //供应商导入模板  
                        case gConst.TEMPLATE_IMPORT_SUPPLIER:
                            strTemplateName = "template_supplier_import.xlsx";
                            break;
                        //客户专属价导入
                        case gConst.TEMPLATE_IMPORT_PERSONALISED_PRICE:
                            strTemplateName = "template_personalised_price_import.xlsx";
                            break;
                        //商品导入模板
                        case gConst.TEMPLATE_IMPORT_ITEMS:
                            strTemplateName = "template_goods_import.xlsx";
                            break;
                        case gConst.TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT:
                            strTemplateName = gConst.PRINT_TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT;
                            break;

                        default:
                            MessageBox.Show(gFun.ReadTextFromLanguage("30203"));
                            return null;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strTemplateName;
        }

        /// <summary>
        /// 指定模板ID，下载Excel模板（导入模板）
        /// </summary>
        public static void DownloadExcelTemplate(int intTemplateTypeID)
        {
            //启动Excel进程
            Microsoft.Office.Interop.Excel.Application oExcel = null;
            Sheets oSheets;
            string strPathSrc = null;
            string strPathDest = null;
            string strTemplateName = null;
            bool blnResult = false;
            try
            {
                //设置鼠标为等待状态
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // A null name ends the method here. The finally block still restores the cursor
                // and closes the MySQL connection, and with oExcel still null nothing is killed.
                strTemplateName = GetImportTemplateName(intTemplateTypeID);
                if (strTemplateName == null) return;
                //启动Excel进程
                oExcel = new Microsoft.Office.Interop.Excel.Application();
                //设置整个程序不显示警告信息
                oExcel.Application.DisplayAlerts = false;

                object oMissing = System.Reflection.Missing.Value;

                //声明源模板地址
                strPathSrc = System.AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\" + strTemplateName;
                
                //将原模板文件拷贝至目标模板地址中
                strPathDest  =  gFun.SeparateStr(strTemplateName, 0, '.') + gFun.GetCurTimeStr(false) + ".xlsx";
                // The suggested file name joins part of the template name with a time string from
                // gFun.GetCurTimeStr and ".xlsx". The user can change the name and folder in the
                // dialog.
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Title = gFun.ReadTextFromLanguage("10543");
                sfd.FileName = strPathDest;
                sfd.DefaultExt = ".xlsx";
                sfd.Filter = "Excel|*.xlsx";
                if (sfd.ShowDialog() == true)
                {
                    //如果是通过另存，那么就用另存的保存路径
                    strPathDest = sfd.FileName;
                }
                else
                {
                    // Excel has already been started by this point. Cancelling leaves blnResult
                    // false, so the finally block kills that Excel process.
                    return;
                }

                // Passing true overwrites any existing file at the chosen path. A missing source
                // template throws, shows its message, and leads to Excel being killed.
                System.IO.File.Copy(strPathSrc, strPathDest, true);

                // Excel is made visible before the workbook opens, and it stays running afterwards
                // so the user can work with the copy.
                oExcel.Visible = true;
               
                //打开指定路径的Excel文件
                oSheets = oExcel.Workbooks.Open(strPathDest, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value).Worksheets;
                //获取指定的工作表
                Microsoft.Office.Interop.Excel.Worksheet oSheet = (Microsoft.Office.Interop.Excel.Worksheet)oSheets[1];
                
                // This flag is set only after the workbook has opened. It keeps the finally block
                // from killing the Excel instance that now shows the copy.
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // The finally block still runs after this return, so Excel is killed and the
                // cursor is restored.
                return;
            }
            finally
            {
                //强行关闭进程
                if (blnResult == false && oExcel != null)
                {
                    // Both the dialog cancel and any exception reach this point with blnResult
                    // false.
                    KillProcess(oExcel);
                }
                //关闭数据库连接，方便从PBL重新打开
                MysqlClass.CloseCnn();
                //恢复鼠标指针
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 打开Excel路径选择器，并返回Excel完整路径
        /// </summary>
        /// <param name="strFileName">Excel文件名称(默认Excel)</param>
        /// <param name="strTitle">Excel路径选择器标题(如果为空，则默认为打印预览的标题)</param>
        /// <returns>成功返回Excel完成目录, 若不成功则返回null</returns>
        public static string SaveAsExcel(string strFileName, string strTitle=null)
        {
            
            // Unlike the other helpers, this method has no try block, so dialog exceptions
            // propagate to the caller. It returns the full chosen path, or null on cancel.
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            if (strTitle == null)
            {
                // Only a null title is replaced with text 30317. An empty string is kept as given.
                strTitle = gFun.ReadTextFromLanguage("30317"); 
            }
            sfd.Title = strTitle;
            sfd.FileName = strFileName;
            sfd.DefaultExt = ".xlsx";
            sfd.Filter = "Excel|*.xlsx";
            if (sfd.ShowDialog() == true)
            {
                return sfd.FileName;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// 打开Excel路径选择器
        /// </summary>
        /// <returns>成功返回Excel完成目录, 若不成功则返回null</returns>
        public static string OpenExcelDialog()
        {
            string strFilePath = null;
            try
            {
                // Only .xlsx files are offered in the dialog. Cancelling leaves strFilePath null,
                // which the method then returns.
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "Excel|*.xlsx";
                if (ofd.ShowDialog() == true)
                {
                    strFilePath = ofd.FileName;
                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strFilePath;
        }

    }
}
