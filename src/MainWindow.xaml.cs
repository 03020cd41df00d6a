/*
 * Runs the main shell window: at construction it sets which side-menu entries show from the
 * logged-in user's flags and the licence, fills the title and the owner name, and renames old
 * print templates once. A side-menu selection puts a module home page into tab 0, and buttons made
 * by AddMenuButton call OpenTab. OpenTab dispatches on a message ID that is also each tab's Tag,
 * so TabIsOpened can find an open tab and reuse it instead of adding a second one. OpenTab first
 * copies its arguments into public static fields. Closing the window closes the database
 * connection and deletes old print temp files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using System.Collections.ObjectModel;
using seltalor.MyClass;

namespace seltalor
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the message ID of the OpenTab call in progress; the finally block of OpenTab puts
        /// it back to -1, so outside a call it reads -1. CreatePOFromSO writes this value into a
        /// new tab's Tag, then replaces that Tag with MSG_ID_PO.
        /// </summary>
        public static int mintHandlerMsgID = -1;
        /// <summary>
        /// These statics keep the op type and parameters of the last OpenTab call. Unlike
        /// mintHandlerMsgID they are not reset afterwards, so they keep that call's values until
        /// the next call overwrites each one, nulls included. The internal receipt, issue, transfer
        /// and adjustment cases can rewrite gintOPType to OP_TYPE_ADD during the call.
        /// </summary>
        public static int gintOPType = 1;
        /// <summary>
        /// gstrPara1 is the value the document cases compare with the open form's ID. When the
        /// caller leaves strPara1 null, OpenTab fills it from confirmedID.
        /// </summary>
        public static string gstrPara1 = null;
        public static string gstrPara2 = null;
        public static string gstrPara3 = null;
        public static string gstrPara4 = null;
        public static string gstrPara5 = null;
        public static string gstrPara6 = null;

        /// <summary>
        /// The start-up steps run in a fixed order inside one try block. Permission, InitCtrls,
        /// ShowSoftwareName and MaintainExcelTemplates each catch and show their own errors, so a
        /// failure inside one of them does not stop the later steps. An exception from
        /// InitializeComponent, a sysFun or ExcelHelper call, or CloseCnn skips every step after it
        /// and shows its message, but the window is still constructed. The connection is closed
        /// again in finally whatever the outcome.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();

                // Permission can call gFun.LanguageChange(0). It runs before ShowSoftwareName,
                // which reads texts through gFun.ReadTextFromLanguage.
                Permission();
                sysFun.LoadSysParameters();

                // InitCtrls reads gVar.gUser.Fullname and then queries the owner name, so the user
                // must already be loaded when the window is built.
                InitCtrls();
                sysFun.InitINIFile();

                ShowSoftwareName();
                sysFun.InitSmallTooltip();

                // MaintainExcelTemplates reads and writes gVar.giniLocal, and here it runs after
                // sysFun.InitINIFile.
                MaintainExcelTemplates();

                if (gConst.IS_DEBUG)   // 在DEBUG模式下才去检查并创建本地打印模板目录
                {
                    ExcelHelper.CheckAndCreateLocalFolder();
                }
                
                sysFun.LoadIDText();
              
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        // 为了方便客户将套打模板备份拷贝到新的机器，初始化时把旧版打印模板文件名改为新版文件名
        // 比如原来的销售单模板是sales_bill.xlsx，改名后为bill_of_sale.xlsx
        private void MaintainExcelTemplates()
        {
            // Every rename follows one rule: the old file is moved to the new name only when the
            // old file exists and the new name is free. When both exist, the old file is left in
            // place and the new one is never overwritten. Example: a folder holding only
            // sales_bill.xlsx ends with only bill_of_sale.xlsx, and a folder holding both keeps
            // both unchanged.
            try
            {
                if (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE)  // 简体中文下将旧模板改名，只执行一次
                {
                    // The flag is checked first, so once it holds 1 the folder is never scanned
                    // again. A missing key reads as 0, and the renames run.
                    if (gVar.giniLocal.ReadInt("print_templates", "already_rename_v1", 0) == 1) return;
                           
                    // The folder name comes from ExcelHelper, so only the current print template
                    // folder under Local in the application's base directory is touched.
                    string strPrintTemplateFolderName = ExcelHelper.GetPrintTemplateFolderName();
                   
                    // BaseDirectory normally ends with a separator, so plain concatenation gives a
                    // path ending in a backslash, and each template file name is appended to it.
                    string strBasePath = System.AppDomain.CurrentDomain.BaseDirectory + @"Local\" + strPrintTemplateFolderName + @"\";

                    // 销售单
                    string strFullPath1 = strBasePath + @"sales_bill.xlsx";
                   
                    // Each block reuses strFullPath2 for its target name and assigns it only when
                    // the old file exists.
                    string strFullPath2 = "";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"bill_of_sale.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            // File.Move keeps the contents and changes only the name. If a move
                            // throws, for example because the file is locked, control jumps to the
                            // catch: the remaining renames are skipped and the flag stays unset,
                            // so the whole pass runs again at the next start.
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 采购入库单
                    strFullPath1 = strBasePath + @"purchase_stock_in.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"warehouse_receipt.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 客户欠款汇总表
                    strFullPath1 = strBasePath + @"customer_due.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"account_receivable.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 客户欠款详单
                    strFullPath1 = strBasePath + @"customer_due_detail.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"account_receivable_detail.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 供应商应付结欠汇总表
                    strFullPath1 = strBasePath + @"supplier_due.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"accounts_payable.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 供应商应付结欠单
                    strFullPath1 = strBasePath + @"supplier_due_detail.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"accounts_payable_detail.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 商品调拨单
                    strFullPath1 = strBasePath + @"goods_transfer.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"inventory_transfer.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 内部退货单
                    strFullPath1 = strBasePath + @"internal_stock_in.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"employee_returns_goods.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 内部领用单
                    strFullPath1 = strBasePath + @"internal_stock_out.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"goods_requisition.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 销售历史单据报表
                    strFullPath1 = strBasePath + @"sales_bill_query.xlsx";
                    // Names are compared exactly, not by prefix, so sales_bill_query.xlsx is
                    // handled here on its own and the earlier sales_bill.xlsx check never touches
                    // it.
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"bill_of_sale_history.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // 往来账务流水账报表
                    strFullPath1 = strBasePath + @"running_account.xlsx";
                    if (System.IO.File.Exists(strFullPath1))
                    {
                        strFullPath2 = strBasePath + @"journal_account.xlsx";
                        if (!System.IO.File.Exists(strFullPath2))
                        {
                            System.IO.File.Move(strFullPath1, strFullPath2);
                        }
                    }

                    // The flag is written only after every rename block has finished without an
                    // exception, and only under simplified Chinese. Under any other language it
                    // stays unset, so switching to simplified Chinese later still runs the pass
                    // once.
                    gVar.giniLocal.WriteInt("print_templates", "already_rename_v1", 1);
                }     
            
            }
            catch (Exception err)
            {
                // The error is shown and not rethrown, so the constructor goes on with the
                // remaining start-up steps.
                MessageBox.Show(err.Message);
            }
        }
        // 点击打印后产生临时文件，关闭软件时删除非当天的临时文件
        private void DeleteTempFolder()
        {
            // Builds a stamp from the year, the two-digit month and the two-digit day. The D2
            // format pads with a zero, so month 3 becomes 03. A file in Resources\Template\Temp
            // under the base directory is deleted when its name does not contain that stamp. If
            // the folder is missing, nothing happens. Window_Closing calls this method.
            try
            {
                string strFolderPath = System.AppDomain.CurrentDomain.BaseDirectory + @"Resources\Template\Temp\";
                if (System.IO.Directory.Exists(strFolderPath))
                {
                    DateTime curdatetime = DateTime.Now;
                    // 获取年
                    string varY = curdatetime.Year.ToString();
                    // 获取月
                    string varM = string.Format("{0:D2}", curdatetime.Month);
                    // 获取日
                    string varD = string.Format("{0:D2}", curdatetime.Day);
                    // The test is a substring match on the file name only; the file system dates
                    // are not read. A file is kept only while its name carries today's stamp, and
                    // a file whose name has no stamp at all is deleted when the loop reaches it.
                    string strDate = varY + varM + varD;
                    // GetFiles is called again for the bound and for each index, so every pass
                    // reads the folder as it is after the deletions made so far.
                    for (int i = 0; i < System.IO.Directory.GetFiles(strFolderPath).ToList().Count; i++)
                    {
                        string strFilePath = System.IO.Directory.GetFiles(strFolderPath)[i];

                        if (!System.IO.Path.GetFileName(strFilePath).Contains(strDate))
                        {
                            System.IO.File.Delete(strFilePath);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The error shows as a message while the window closes. Window_Closing never
                // cancels, so the close still goes ahead.
                MessageBox.Show(err.Message);
            }
        }

        #region 初始化窗口元素和权限
        // 权限
        private void Permission()
        {
            // Starts true and is cleared only when the licence is active but has no multi-language
            // module. Only in that case is the language forced back to simplified Chinese below.
            bool blnIsNeedLanguageChange = true;

            try
            {
                // Each module entry follows one rule: it is visible when its own management flag
                // equals 1 or the user is an admin, and collapsed otherwise. Example: IsAdmin 0
                // with EnabledSalesManagement 0 collapses the sales entry, and IsAdmin 1 shows it
                // whatever the flag holds. A flag value other than 1, such as 2, counts as off.
                if (gVar.gUser.EnabledSalesManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                    lsvitemSales.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsvitemSales.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.gUser.EnabledPurchaseManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                    lsvitemParchase.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsvitemParchase.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.gUser.EnabledInventoryManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                    lsvitemInventory.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsvitemInventory.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The fund management flag drives lsvCashFlow and the base data flag drives
                // lsvBaseData. The control names differ from the flag names, but the rule is the
                // same.
                if (gVar.gUser.EnabledFundManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                    lsvCashFlow.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsvCashFlow.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.gUser.EnabledBaseDataManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                    lsvBaseData.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lsvBaseData.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.gUser.EnabledSettingsManagement == 1 || gVar.gUser.IsAdmin == 1)
                {
                     lsvitemSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                     lsvitemSettings.Visibility = System.Windows.Visibility.Collapsed;
                }

                // 如果处于非体验版状态下
                if (!gVar.gblnIsUsingOnlineTrial)
                {
                    // 只有选了多语言模块的才需要显示语言切换菜单
                    if (gVar.gLicense != null && gVar.gLicense.IsActived == 1)
                    {
                        // There are three outcomes. An active licence with the module shows the
                        // language button and its separator. An active licence without it hides
                        // both and clears blnIsNeedLanguageChange. No licence, or an inactive one,
                        // hides both but leaves the flag true, so the language is not forced. In
                        // the trial state none of this runs, and both controls keep their current
                        // visibility.
                        if (gVar.gLicense.IsMultilanguage == 1)
                        {
                            btnLanguage.Visibility = System.Windows.Visibility.Visible;
                            sptLanguage.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            btnLanguage.Visibility = System.Windows.Visibility.Collapsed;
                            sptLanguage.Visibility = System.Windows.Visibility.Collapsed;
                            blnIsNeedLanguageChange = false;
                        }
                    }
                    else
                    {
                        btnLanguage.Visibility = System.Windows.Visibility.Collapsed;
                        sptLanguage.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (!blnIsNeedLanguageChange)
                    {
                        // A missing key reads as -1, which differs from 0, so a settings file with
                        // no stored language also triggers the switch. Example: stored 1 or
                        // missing leads to LanguageChange(0); stored 0 changes nothing.
                        int intLastLanguageID = gVar.giniLocal.ReadInt(gConst.INI_LANGUAGE, gConst.INI_DEFAULT, -1);
                        if (intLastLanguageID != 0)  // 上次选择的不是简体中文
                        {            
                            // 强制切换为简体中文
                            gFun.LanguageChange(0);
                        }   
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void SetOwnerName()
        {
            try
            {
                // The owner ID goes through MySqlHelper.EscapeString before it is placed in the
                // quoted literal. A null ID is sent as an empty literal instead of throwing.
                string strSQL = "select owner_name from owner where owner_id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(gVar.gstrOwnerID ?? "") + "'";
                // The single value read here becomes the owner name in the title bar.
                // FeedbackCompanySettings can later replace it without a query.
                txtOwnerName.Text = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 需要接收基础资料中的填写公司名的实时反馈，显示在标题工具条上
        public void FeedbackCompanySettings(string strCompanyName)
        {
            // Only the shown text changes; nothing is stored. The next SetOwnerName call shows
            // whatever the database then holds.
            txtOwnerName.Text = strCompanyName;
        }

        // 标题中显示当前软件名
        private void ShowSoftwareName()
        {
            try
            {
                // The title is the software name plus one suffix chosen by state: trial and
                // expired, trial still running, or not in trial, where the licence's active state
                // picks the key. All suffix texts are looked up by key through
                // gFun.ReadTextFromLanguage, so calling this again after a language change, as
                // btnLanguage_Click does, rebuilds the title in the current language.
                string strSoftwareName = seltalor.MyClass.gFun.GetSoftwareName();
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    if (gVar.gblnHasExpired)
                    {
                        // The expired suffix is appended with no space before it, unlike the other
                        // two branches, which insert one.
                        strSoftwareName = strSoftwareName + gFun.ReadTextFromLanguage("20400");
                    }
                    else
                    {
                        strSoftwareName = strSoftwareName + " " + gFun.ReadTextFromLanguage("20401");
                        // The ? in the looked-up text is replaced by the remaining trial days.
                        // Example: 5 days puts 5 in its place. With 1 or fewer days, every
                        // occurrence of days anywhere in the whole title, software name included,
                        // also becomes day, so both 1 and 0 give the singular word.
                        strSoftwareName = strSoftwareName.Replace("?", gVar.TrialDaysRemainning.ToString());
                        if (gVar.TrialDaysRemainning <= 1)
                        {
                            strSoftwareName = strSoftwareName.Replace("days", "day");
                        }
                    }
                }
                else
                {
                    // gVar.gLicense is checked for null before IsActived is read. With no licence
                    // object, or IsActived other than 1, the second key is used.
                    strSoftwareName = strSoftwareName + " " + gFun.ReadTextFromLanguage(gVar.gLicense != null && gVar.gLicense.IsActived == 1 ? "20402" : "20403");
                }

                // Title is set only after the whole string is built, so an exception in any lookup
                // leaves the earlier title unchanged.
                this.Title = strSoftwareName;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 初始化控件
        private void InitCtrls()
        {
            try
            {
                // The user's full name is set first and then the owner name. SetOwnerName catches
                // its own errors, so a failed query shows a message without undoing the user name.
                txtFullNameOfCurUser.Text = gVar.gUser.Fullname;              
                SetOwnerName();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        #endregion

        #region Tab标签
          /// <summary>
         /// 
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
         /// <param name="intHandlerMsgID"></param>
         /// <param name="intOPType">是创建(testAdd=1) 修改(testEdit=2) 还是查看(testDisplay=3)</param>
         /// <param name="strPara1"></param>
         /// <param name="strPara2"></param>
         /// <param name="strPara3"></param>
         /// <param name="confirmedID">文档ID（同strPara1）</param>
         /// <param name="systemPara">附加参数（同strPara2）</param>
        public void OpenTab(object sender, RoutedEventArgs e, int intHandlerMsgID, int intOPType = -1, string strPara1 = null, string strPara2 = null, string strPara3 = null,
            string strPara4 = null, string strPara5 = null, string strPara6 = null, string confirmedID = null, string systemPara = null)
        {
            // Each case takes one of three shapes, all keyed by the tab Tag. A list or settings
            // tab is created once and afterwards only reselected. A report tab is rebuilt when
            // parameters arrive. A document form is matched by op type and ID: it is kept when it
            // matches and replaced by a fresh form when it does not. Each handled case sets
            // e.Handled, so the routed event goes no further. An ID that matches no case changes
            // nothing.
            try
            {
                // The arguments are copied into the statics before the switch, and each case reads
                // gintOPType and gstrPara1 rather than the parameters.
                mintHandlerMsgID = intHandlerMsgID;
                gintOPType = intOPType;
                gstrPara1 = strPara1;
                gstrPara2 = strPara2;
                gstrPara3 = strPara3;
                gstrPara4 = strPara4;
                gstrPara5 = strPara5;
                gstrPara6 = strPara6;
                // The fallbacks apply only when the positional value is null. Example: strPara1
                // null and confirmedID D1 ends with gstrPara1 = D1; if both are given, strPara1
                // wins. systemPara fills gstrPara2 the same way.
                if (gstrPara1 == null) gstrPara1 = confirmedID;
                if (gstrPara2 == null) gstrPara2 = systemPara;

                // blnIsNew marks a tab that still has to be added. blnIsAdd picks the return
                // variant in the bill cases. blnIsNewWindow tells the bill cases whether a fresh
                // form must be built. The cases that rely on blnIsAdd and blnIsNewWindow set them
                // again themselves.
                TabItem oTabItem = null;
                string strTitle;
                bool blnIsNew = false;
                bool blnIsAdd = false;
                bool blnIsNewWindow = true;
                switch (mintHandlerMsgID)
                {
                    case gConst.MSG_ID_TECH_SUPPORT:
                        // This is the plain single-tab shape. TabIsOpened looks for a tab whose
                        // Tag equals this ID. If there is none, a tab with the close-button style
                        // is built, tagged, titled from a language key, and added and selected
                        // through addTab. If one exists, it is only selected and keeps its
                        // content.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            // FindResource throws when the style key is not found. As with any
                            // error here, the catch shows the message and no tab is added.
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            // The Tag is the message ID boxed as int. TabIsOpened, CloseSpecifyTab
                            // and RefreshDatagridInGoods cast it back to int, so every tab after
                            // index 0 must carry an int Tag.
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20409");
                            seltalor.Settings.TechSupport oTechSupport = new Settings.TechSupport();
                            oTabItem.Content = oTechSupport;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_CUSTOMER:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20410");
                            seltalor.Sales.Customer oCustomer = new Sales.Customer();
                            oTabItem.Content = oCustomer;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_EP:
                        // Only this case creates tabs with this Tag, so the reuse branch below can
                        // cast the open tab's content straight to CustomerSpecificPrice.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20418");
                            seltalor.Settings.CustomerSpecificPrice oExclusivePrice = new Settings.CustomerSpecificPrice();
                            // Opened from a customer list with that customer's id: its prices are shown.
                            if (gstrPara1 != null)
                            {
                                oExclusivePrice.ReceiveData(gstrPara1);
                            }
                            oTabItem.Content = oExclusivePrice;
                            addTab(oTabItem);
                        }
                        else
                        {
                            // An open tab is switched to the customer asked for.
                            if (gstrPara1 != null) ((Settings.CustomerSpecificPrice)oTabItem.Content).ReceiveData(gstrPara1);
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_QTN:
                        // Document shape judged through statics. The open quotation is judged by
                        // Sale.Qtn.mintOPType and mstrCurQtnID, not by the tab content. A match
                        // means the same op type and either an add or the same quotation ID, and
                        // then the tab is only selected. Example: the open tab views Q1; viewing
                        // Q1 again just selects it, while viewing Q2 falls through and a new form
                        // replaces the content.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if ((Sale.Qtn.mintOPType == gintOPType))  // 如果是查看已存在的报价单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Sale.Qtn.mstrCurQtnID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }
                        // The op type picks the title key. Any other op type returns at once,
                        // without setting e.Handled. A tab built above is then never added, and an
                        // open tab is left untouched. The finally block still resets
                        // mintHandlerMsgID.
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("10466");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10467");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10468");
                                break;
                            default:
                                return;
                        }
                        // A fresh form replaces the content even in a reused tab, so unsaved input
                        // in the old form is dropped. For an add started from a menu button,
                        // gstrPara1 is null.
                        Sale.Qtn oSq = new Sale.Qtn();
                        oTabItem.Content = oSq;

                        oSq.ReceiveData(gintOPType, gstrPara1);

                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SO:
                        // Same shape as the quotation, judged by the Sale.SaleOrder statics.
                        // OP_TYPE_ADD_FROM_QTN shares the add title but is compared as its own op
                        // type. Because it is not OP_TYPE_ADD, a match also needs the ID to equal
                        // mstrCurOrderID.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if ((Sale.SaleOrder.mintOPType == gintOPType))  // 如果是查看已存在的销售订单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Sale.SaleOrder.mstrCurOrderID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                            case gConst.OP_TYPE_ADD_FROM_QTN:
                                strTitle = gFun.ReadTextFromLanguage("10469");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10470");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10471");
                                break;
                            default:
                                return;
                        }
                        Sale.SaleOrder oSaleOrder = new Sale.SaleOrder();
                        oTabItem.Content = oSaleOrder;

                        oSaleOrder.ReceiveData(gintOPType, gstrPara1);

                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SO_FOLLOW_UP:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10472");
                            seltalor.Sale.SOFollowUp oSaleConfirmation = new Sale.SOFollowUp();
                            oTabItem.Content = oSaleConfirmation;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SB:        // sales
                    case gConst.MSG_ID_SR:        // return
                        // Both flags are reset at the start of this case, so only the match test
                        // below decides whether a tab is added and whether the form is rebuilt.
                        blnIsNewWindow = true;
                        blnIsNew = false;
                        // blnIsAdd is false for the sale id and true for the return id. It is
                        // passed to Invoice.ReceiveData as its third argument and chooses which
                        // title set is used.
                        if (mintHandlerMsgID == gConst.MSG_ID_SB)
                        {
                            blnIsAdd = false;
                        }
                        else
                        {
                            blnIsAdd = true;
                        }

                        // Unlike the quotation case, a match here does not leave early. It only
                        // clears blnIsNew and blnIsNewWindow, and the code below still sets the
                        // header and selects the tab. Example: the sale tab edits B7. A request to
                        // edit B7 keeps the form; a request to edit B8 puts a new Invoice in the
                        // same tab.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            // The sale variant and the return variant sit in separate tabs, so the
                            // open bill of this tab is matched by its own op type and bill ID.
                            Sale.Invoice oOpenedBill = oTabItem.Content as Sale.Invoice;
                            // When the content is not an Invoice, the as-cast gives null and the
                            // tab counts as unmatched, so it gets a fresh form.
                            if (oOpenedBill != null && oOpenedBill.GetOPType() == gintOPType)  // 如果是查看已存在的销售单/销售退货单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedBill.GetID())))
                                {
                                    blnIsNew = false;
                                    blnIsNewWindow = false;
                                }
                            }
                        }

                        // The sale variant accepts OP_TYPE_ADD_FROM_ORDER and the return variant
                        // does not. Any op type outside the listed ones marks the event handled
                        // and returns, so a tab created above for it is never added.
                        if (!blnIsAdd)
                        {
                            switch (gintOPType)
                            {
                                case gConst.OP_TYPE_ADD:
                                    strTitle = gFun.ReadTextFromLanguage("10473");
                                    break;
                                case gConst.OP_TYPE_VIEW:
                                    strTitle = gFun.ReadTextFromLanguage("10474");
                                    break;
                                case gConst.OP_TYPE_EDIT:
                                    strTitle = gFun.ReadTextFromLanguage("10475");
                                    break;
                                case gConst.OP_TYPE_ADD_FROM_ORDER:
                                    strTitle = gFun.ReadTextFromLanguage("10264");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }
                        else
                        {
                            switch (gintOPType)
                            {
                                case gConst.OP_TYPE_ADD:
                                    strTitle = gFun.ReadTextFromLanguage("10476");
                                    break;
                                case gConst.OP_TYPE_VIEW:
                                    strTitle = gFun.ReadTextFromLanguage("10477");
                                    break;
                                case gConst.OP_TYPE_EDIT:
                                    strTitle = gFun.ReadTextFromLanguage("10478");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }

                        // A new Invoice is built whenever there is no match, including inside a
                        // reused tab, and it replaces that tab's content.
                        if (blnIsNewWindow)
                        {
                            Sale.Invoice oSaleBill = new Sale.Invoice();
                            oSaleBill.ReceiveData(gintOPType, gstrPara1, blnIsAdd);
                            oTabItem.Content = oSaleBill;
                        }
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;

                        break;
                    case gConst.MSG_ID_INVOICE:
                        // This case has its own Tag, separate from MSG_ID_SB, so this new-bill tab
                        // and a bill opened through MSG_ID_SB can be open side by side. The form
                        // always starts as a sale add with no ID and blnIsAdd false, whatever op
                        // type or parameters the call carried. An open tab is only selected.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10479");
                            // 销售开单 = the sales bill entry (Sale.Invoice), opened for a new bill
                            Sale.Invoice oSaleInvoice = new Sale.Invoice();
                            oSaleInvoice.ReceiveData(gConst.OP_TYPE_ADD, null, false);
                            oTabItem.Content = oSaleInvoice;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_QTN_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20420");
                            Sale.QtnList oSqQuery = new Sale.QtnList();
                            oTabItem.Content = oSqQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SO_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20422");
                            seltalor.Sale.SoList oSaleOrderQuery = new Sale.SoList();
                            oTabItem.Content = oSaleOrderQuery;
                            addTab(oTabItem);

                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVOICE_LIST:
                        // A new tab passes the three parameters even when all are null. An open
                        // tab is rebuilt only when gstrPara1 is non-null, so a plain menu click
                        // keeps the open list and its filters, while a call carrying a first
                        // parameter replaces the list.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20424");
                            seltalor.Sale.InvoiceList oSaleBillQuery = new Sale.InvoiceList();
                            oSaleBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            oTabItem.Content = oSaleBillQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null)
                            {
                                seltalor.Sale.InvoiceList oSaleBillQuery = new Sale.InvoiceList();
                                oSaleBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                oTabItem.Content = oSaleBillQuery;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SALES_QTY:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20426");
                            seltalor.Sale.SalesVolume oSalesStatistics = new Sale.SalesVolume();
                            oTabItem.Content = oSalesStatistics;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_EMPLOYEE_PERFORMANCE:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20427");
                            seltalor.Sale.SalesBySalesperson oSalesPerformance = new Sale.SalesBySalesperson();
                            oTabItem.Content = oSalesPerformance;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_CUSTOMER_STATEMENT:
                        // Unlike the invoice list, a new statement tab skips ReceiveData when
                        // gstrPara1 is null, so the statement starts from its own settings.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20428");
                            seltalor.Finance.CustomerStatement oCustomerStatement = new Finance.CustomerStatement();
                            if (gstrPara1 != null)
                            {
                                oCustomerStatement.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            }
                            oTabItem.Content = oCustomerStatement;
                            addTab(oTabItem);
                        }
                        else
                        {
                            // Opened from the dues list with a customer and dates: the statement
                            // is rebuilt for them, otherwise the open statement stays as it is.
                            if (gstrPara1 != null)
                            {
                                seltalor.Finance.CustomerStatement oCustomerStatement = new Finance.CustomerStatement();
                                oCustomerStatement.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                oTabItem.Content = oCustomerStatement;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_CUSTOMER_AR:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20429");
                            seltalor.Finance.CustomerAR oCustomerDue = new Finance.CustomerAR();
                            oTabItem.Content = oCustomerDue;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SUPPLIER_AP:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20516");
                            seltalor.Finance.SupplierAP oSupplierDue = new Finance.SupplierAP();
                            oTabItem.Content = oSupplierDue;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_GROSS_PROFIT:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20430");
                            seltalor.Finance.GrossProfit oGrossProfit = new Finance.GrossProfit();
                            oTabItem.Content = oGrossProfit;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SUPPLIER:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20500");
                            seltalor.Purchase.Supplier oSupplier = new Purchase.Supplier();
                            oTabItem.Content = oSupplier;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PURCHASE_ADVISER:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20502");
                            seltalor.Purchase.CreatePOFromSO oPurchaseAdviser = new Purchase.CreatePOFromSO();
                            oTabItem.Content = oPurchaseAdviser;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SUPPLIER_STATEMENT:
                        // Mirrors the customer statement: the parameters are applied when
                        // gstrPara1 is non-null, both for a new tab and for an open one.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20514");
                            seltalor.Finance.SupplierStatement oSupplierStatement = new Finance.SupplierStatement();
                            if (gstrPara1 != null)
                            {
                                oSupplierStatement.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            }
                            oTabItem.Content = oSupplierStatement;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null)
                            {
                                seltalor.Finance.SupplierStatement oSupplierStatement = new Finance.SupplierStatement();
                                oSupplierStatement.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                oTabItem.Content = oSupplierStatement;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    // Same pattern as the sale bill: the purchase id and the purchase-return id
                    // share the PurchaseReceipt form, blnIsAdd is true for the return id, and each variant
                    // keeps its own tab, matched by the open form's op type and ID.
                    case gConst.MSG_ID_PURCHASE_RECEIPT:        // purchase
                    case gConst.MSG_ID_PURCHASE_RETURN:        // return
                        blnIsNewWindow = true;
                        blnIsNew = false;
                        if (mintHandlerMsgID == gConst.MSG_ID_PURCHASE_RECEIPT)
                        {
                            blnIsAdd = false;
                        }
                        else
                        {
                            blnIsAdd = true;
                        }

                        // Unmatched reuse example: the purchase tab views P1 and an edit of P1 is
                        // requested. The op types differ, so a new PurchaseReceipt replaces the
                        // old one and the tab gets the edit title.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            Purchase.PurchaseReceipt oOpenedPI = oTabItem.Content as Purchase.PurchaseReceipt;
                            if (oOpenedPI != null && oOpenedPI.GetOPType() == gintOPType)  // 如果是查看已存在的进货单/进货退货单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedPI.GetID())))
                                {
                                    blnIsNew = false;
                                    blnIsNewWindow = false;
                                }
                            }
                        }

                        // OP_TYPE_ADD_FROM_ORDER is accepted only for the purchase variant. For a
                        // return it falls to default, which marks the event handled and returns.
                        if (!blnIsAdd)
                        {
                            switch (gintOPType)
                            {
                                case gConst.OP_TYPE_ADD:
                                    strTitle = gFun.ReadTextFromLanguage("10482");
                                    break;
                                case gConst.OP_TYPE_VIEW:
                                    strTitle = gFun.ReadTextFromLanguage("10483");
                                    break;
                                case gConst.OP_TYPE_EDIT:
                                    strTitle = gFun.ReadTextFromLanguage("10484");
                                    break;
                                case gConst.OP_TYPE_ADD_FROM_ORDER:
                                    strTitle = gFun.ReadTextFromLanguage("10147");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }
                        else
                        {
                            switch (gintOPType)
                            {
                                case gConst.OP_TYPE_ADD:
                                    strTitle = gFun.ReadTextFromLanguage("10485");
                                    break;
                                case gConst.OP_TYPE_VIEW:
                                    strTitle = gFun.ReadTextFromLanguage("10486");
                                    break;
                                case gConst.OP_TYPE_EDIT:
                                    strTitle = gFun.ReadTextFromLanguage("10487");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }

                        if (blnIsNewWindow)
                        {
                            Purchase.PurchaseReceipt oPI = new Purchase.PurchaseReceipt();
                            oPI.ReceiveData(gintOPType, gstrPara1, blnIsAdd);
                            oTabItem.Content = oPI;
                        }
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;

                        break;
                    case gConst.MSG_ID_PURCHASE_RECEIPT_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20512");
                            seltalor.Purchase.PurchaseReceiptList oPIQuery = new Purchase.PurchaseReceiptList();
                            oTabItem.Content = oPIQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PO:
                        // Same static-field shape as the quotation, judged by
                        // Purchase.PO.mintOPType and mstrPOID. OP_TYPE_ADD_FROM_SO matches on op
                        // type alone, like OP_TYPE_ADD, so a second request of that kind only
                        // reselects the open order. CreatePOFromSO is the path that replaces it
                        // with adviser data.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if ((Purchase.PO.mintOPType == gintOPType))  // 如果是查看已存在的采购订单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || gintOPType == gConst.OP_TYPE_ADD_FROM_SO || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Purchase.PO.mstrPOID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("10488");
                                break;
                            case gConst.OP_TYPE_ADD_FROM_SO:
                                strTitle = gFun.ReadTextFromLanguage("10489");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10490");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10491");
                                break;
                            default:
                                return;
                        }
                        Purchase.PO oPO = new Purchase.PO();
                        // The third argument is null on this path. CreatePOFromSO passes a
                        // collection in that position and a supplier ID after it.
                        oPO.ReceiveData(gintOPType, gstrPara1, null);
                        oTabItem.Content = oPO;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PO_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20510");
                            seltalor.Purchase.POList oPOQuery = new Purchase.POList();
                            oTabItem.Content = oPOQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_GOODS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20800");
                            seltalor.GoodsFolder.Goods oGoods = new GoodsFolder.Goods();
                            oTabItem.Content = oGoods;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_GOODS_ADD:
                        // The add form is opened only once. While a goods-add tab exists, later
                        // requests only select it and keep what was typed.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10492");
                            seltalor.GoodsFolder.GoodsEdit oGoodsEdit = new GoodsFolder.GoodsEdit();
                            oGoodsEdit.ReceiveData(gConst.OP_TYPE_ADD, null);
                            oTabItem.Content = oGoodsEdit;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_GOODS_EDIT:
                        // Edit and view differ from add: an open tab always gets a new GoodsEdit
                        // for gstrPara1. Opening another item replaces the open one and drops its
                        // unsaved changes.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10493");
                            seltalor.GoodsFolder.GoodsEdit oGoodsEdit = new GoodsFolder.GoodsEdit();
                            oGoodsEdit.ReceiveData(gConst.OP_TYPE_EDIT, gstrPara1);
                            oTabItem.Content = oGoodsEdit;
                            addTab(oTabItem);
                        }
                        else
                        {
                            seltalor.GoodsFolder.GoodsEdit oGoodsEdit = new GoodsFolder.GoodsEdit();
                            oGoodsEdit.ReceiveData(gConst.OP_TYPE_EDIT, gstrPara1);
                            oTabItem.Content = oGoodsEdit;
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_GOODS_VIEW:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10494");
                            seltalor.GoodsFolder.GoodsEdit oGoodsEdit = new GoodsFolder.GoodsEdit();
                            oGoodsEdit.ReceiveData(gConst.OP_TYPE_VIEW, gstrPara1);
                            oTabItem.Content = oGoodsEdit;
                            addTab(oTabItem);
                        }
                        else
                        {
                            seltalor.GoodsFolder.GoodsEdit oGoodsEdit = new GoodsFolder.GoodsEdit();
                            oGoodsEdit.ReceiveData(gConst.OP_TYPE_VIEW, gstrPara1);
                            oTabItem.Content = oGoodsEdit;
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PAYMENT_RECEIPT:
                        // Once the tab is open it is always reused, and it always gets a new form.
                        // A match only selects it early, an unmatched open tab also keeps blnIsNew
                        // false, and both paths reach the rebuild below. gstrPara2 and gstrPara3
                        // are passed along with the ID.
                        blnIsNew = false;

                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            Finance.PaymentReceipt oOpenedReceipt = oTabItem.Content as Finance.PaymentReceipt;
                            if (oOpenedReceipt != null && oOpenedReceipt.GetOPType() == gintOPType)  // 如果是查看已存在的收款单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedReceipt.GetRPID())))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    blnIsNew = false;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("10495");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10496");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10497");
                                break;
                            default:
                                return;
                        }

                        // The receipt is built for every request with a listed op type, a matching
                        // one included, so a repeated view reloads the receipt from the current
                        // parameters.
                        Finance.PaymentReceipt oReceipt = new Finance.PaymentReceipt();
                        oReceipt.ReceiveData(gintOPType, gstrPara1, gstrPara2, gstrPara3);
                        oTabItem.Content = oReceipt;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PAYMENT_RECEIPT_LIST:
                        // As with the statements, parameters are applied only when gstrPara1 is
                        // non-null, both for a new tab and for an open one.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20708");
                            Finance.PaymentReceiptList oReceiptQuery = new Finance.PaymentReceiptList();
                            if (gstrPara1 != null)
                            {
                                oReceiptQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            }
                            oTabItem.Content = oReceiptQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null)
                            {
                                Finance.PaymentReceiptList oReceiptQuery = new Finance.PaymentReceiptList();
                                oReceiptQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                oTabItem.Content = oReceiptQuery;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PAYMENT_VOUCHER:
                        // Same flow as the payment receipt, with GetPaymentID as the ID compared.
                        blnIsNew = false;

                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            Finance.PaymentVoucher oOpenedPayment = oTabItem.Content as Finance.PaymentVoucher;
                            if (oOpenedPayment != null && oOpenedPayment.GetOPType() == gintOPType)  // 如果是查看已存在的付款单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedPayment.GetPaymentID())))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    blnIsNew = false;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("10498");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10499");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10500");
                                break;
                            default:
                                return;
                        }

                        Finance.PaymentVoucher oPaymentBill = new Finance.PaymentVoucher();
                        oPaymentBill.ReceiveData(gintOPType, gstrPara1, gstrPara2, gstrPara3);
                        oTabItem.Content = oPaymentBill;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PAYMENT_VOUCHER_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20710");
                            seltalor.Finance.PaymentVoucherList oPaymentBillQuery = new Finance.PaymentVoucherList();
                            if (gstrPara1 != null)
                            {
                                oPaymentBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            }
                            oTabItem.Content = oPaymentBillQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null)
                            {
                                seltalor.Finance.PaymentVoucherList oPaymentBillQuery = new Finance.PaymentVoucherList();
                                oPaymentBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                oTabItem.Content = oPaymentBillQuery;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;

                    case gConst.MSG_ID_EXPENSE:
                        // Static-field shape judged by Finance.Expense.mintOPType and
                        // mstrVoucherID. A match selects the tab and leaves; otherwise a new
                        // Expense replaces any open one.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if (Finance.Expense.mintOPType == gintOPType)  // 如果是查看已存在的费用单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Finance.Expense.mstrVoucherID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("20705");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10501");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10502");
                                break;
                            default:
                                return;
                        }
                        Finance.Expense oExpense = new Finance.Expense();
                        oExpense.ReceiveData(gintOPType, gstrPara1);
                        oTabItem.Content = oExpense;

                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_EXPENSE_QUERY:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20715");
                            seltalor.Finance.ExpenseList oExpenseQuery = new Finance.ExpenseList();
                            oTabItem.Content = oExpenseQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;

                    case gConst.MSG_ID_INCOME:
                        // Mirrors the expense case. Its view and edit titles use the same keys as
                        // the expense view and edit; only the add key differs.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if (Finance.Income.mintOPType == gintOPType)  // 如果是查看已存在的收入单
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Finance.Income.mstrVoucherID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                strTitle = gFun.ReadTextFromLanguage("20704");
                                break;
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10501");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10502");
                                break;
                            default:
                                return;
                        }

                        Finance.Income oIncome = new Finance.Income();
                        oIncome.ReceiveData(gintOPType, gstrPara1);
                        oTabItem.Content = oIncome;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INCOME_QUERY:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20713");
                            seltalor.Finance.IncomeList oIncomeQuery = new Finance.IncomeList();
                            oTabItem.Content = oIncomeQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_JOURNALS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20717");
                            seltalor.Finance.Journals oRunningAccount = new Finance.Journals();
                            oTabItem.Content = oRunningAccount;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_NET_PROFIT:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20719");
                            seltalor.Finance.NetProfit oNetProfit = new Finance.NetProfit();
                            oTabItem.Content = oNetProfit;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;                    
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                        // Uses an instance getter like the bills, but a match leaves early like
                        // the quotation. The match test compares the op type as passed, before the
                        // default branch below remaps it.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            Inventory.InternalGoodsReceipt oOpenedStockIn = oTabItem.Content as Inventory.InternalGoodsReceipt;
                            if (oOpenedStockIn != null && oOpenedStockIn.GetOPType() == gintOPType)
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedStockIn.GetID())))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }

                        // Only view and edit are named. Any other op type, including the -1 a menu
                        // button passes, becomes OP_TYPE_ADD, is written back to the static
                        // gintOPType and gets the add title. Example: OpenTab(s, e,
                        // MSG_ID_INTERNAL_GOODS_RECEIPT) builds an add form with gstrPara1 null.
                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10503");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10504");
                                break;
                            default:
                                {
                                    gintOPType = gConst.OP_TYPE_ADD;
                                    strTitle = gFun.ReadTextFromLanguage("10505");
                                }
                                break;
                        }

                        Inventory.InternalGoodsReceipt oInternalStockIn = new Inventory.InternalGoodsReceipt();
                        oInternalStockIn.ReceiveData(gintOPType, gstrPara1);
                        oTabItem.Content = oInternalStockIn;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INTERNAL_STOCK_IN_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20609");
                            seltalor.Inventory.InternalGoodsReceiptList oInternalStockInQuery = new Inventory.InternalGoodsReceiptList();
                            oTabItem.Content = oInternalStockInQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                        // Same as the internal receipt, for InternalGoodsIssue, and it turns
                        // unnamed op types into add the same way.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            Inventory.InternalGoodsIssue oOpenedStockOut = oTabItem.Content as Inventory.InternalGoodsIssue;
                            if (oOpenedStockOut != null && oOpenedStockOut.GetOPType() == gintOPType)
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(oOpenedStockOut.GetID())))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }

                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10506");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10507");
                                break;
                            default:
                                {
                                    gintOPType = gConst.OP_TYPE_ADD;
                                    strTitle = gFun.ReadTextFromLanguage("10508");
                                }
                                break;
                        }

                        Inventory.InternalGoodsIssue oInternalStockOut = new Inventory.InternalGoodsIssue();
                        oInternalStockOut.ReceiveData(gintOPType, gstrPara1);
                        oTabItem.Content = oInternalStockOut;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20611");
                            seltalor.Inventory.InternalGoodsIssueList oInternalStockOutQuery = new Inventory.InternalGoodsIssueList();
                            oTabItem.Content = oInternalStockOutQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_TRANSFER:
                        // Static-field shape through InventoryTransfer.mintOPType and mstrID, with
                        // the same mapping of unnamed op types to add as the internal receipt.
                        // ReceiveData gets false as its third argument.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if (Inventory.InventoryTransfer.mintOPType == gintOPType)
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Inventory.InventoryTransfer.mstrID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }

                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10509");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10510");
                                break;
                            default:
                                {
                                    gintOPType = gConst.OP_TYPE_ADD;
                                    strTitle = gFun.ReadTextFromLanguage("10511");
                                }
                                break;
                        }

                        Inventory.InventoryTransfer oGoodsTransfer = new Inventory.InventoryTransfer();
                        oGoodsTransfer.ReceiveData(gintOPType, gstrPara1,false);
                        oTabItem.Content = oGoodsTransfer;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_TRANSFER_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20615");
                            seltalor.Inventory.InventoryTransferList oGoodsTransferQuery = new Inventory.InventoryTransferList();
                            oTabItem.Content = oGoodsTransferQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                        // Same as the transfer, for InventoryAdjustment: judged by its own
                        // statics, unnamed op types become add, and the third argument is false.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                        }
                        else
                        {
                            if (Inventory.InventoryAdjustment.mintOPType == gintOPType)
                            {
                                if (gintOPType == gConst.OP_TYPE_ADD || (gintOPType != gConst.OP_TYPE_ADD && gstrPara1.Equals(Inventory.InventoryAdjustment.mstrID)))
                                {
                                    tabControl.SelectedItem = oTabItem;
                                    e.Handled = true;
                                    break;
                                }
                            }
                        }

                        switch (gintOPType)
                        {
                            case gConst.OP_TYPE_VIEW:
                                strTitle = gFun.ReadTextFromLanguage("10512");
                                break;
                            case gConst.OP_TYPE_EDIT:
                                strTitle = gFun.ReadTextFromLanguage("10513");
                                break;
                            default:
                                {
                                    gintOPType = gConst.OP_TYPE_ADD;
                                    strTitle = gFun.ReadTextFromLanguage("10514");
                                }
                                break;
                        }

                        Inventory.InventoryAdjustment oStockCount = new Inventory.InventoryAdjustment();
                        oStockCount.ReceiveData(gintOPType, gstrPara1,false);
                        oTabItem.Content = oStockCount;
                        oTabItem.Header = strTitle;

                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20613");
                            seltalor.Inventory.InventoryAdjustmentList oStockCountQuery = new Inventory.InventoryAdjustmentList();
                            oTabItem.Content = oStockCountQuery;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("30347");
                            seltalor.Inventory.StockInOutSummary oInOutSummary = new Inventory.StockInOutSummary();
                            oTabItem.Content = oInOutSummary;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_INVENTORY_REPORT:             
                            oTabItem = TabIsOpened(mintHandlerMsgID);
                            if (oTabItem == null)
                            {
                                oTabItem = new TabItem();
                                var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                                oTabItem.Style = tabItemStyle;
                                oTabItem.Tag = mintHandlerMsgID;
                                oTabItem.Header = gFun.ReadTextFromLanguage("20617");
                                seltalor.Inventory.InventoryReport oBalanceReport = new Inventory.InventoryReport();
                                oTabItem.Content = oBalanceReport;
                                addTab(oTabItem);
                            }
                            else
                            {
                                tabControl.SelectedItem = oTabItem;
                            }
                            e.Handled = true;
                            break;
                    case gConst.MSG_ID_INVENTORY_DETAIL_REPORT:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            blnIsNew = true;
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10515");
                        }
                        else
                        {
                            // An open tab keeps the header it got when created, while its content
                            // is replaced below.
                            blnIsNew = false;
                        }
                        // The detail inventory report is rebuilt from the parameters each time,
                        // like the other detail reports.
                        seltalor.Inventory.InventoryDetails oInventoryReport = new Inventory.InventoryDetails();
                        // All six parameters are passed without checks, so a call with every
                        // parameter null still rebuilds the report, with null inputs.
                        oInventoryReport.ReceiveData(gstrPara1, gstrPara2, gstrPara3, gstrPara4, gstrPara5, gstrPara6);
                        oTabItem.Content = oInventoryReport;
                        if (blnIsNew)
                        {
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }

                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_USER_SETTINGS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20908");
                            seltalor.Settings.UserSettings oUserSettings = new Settings.UserSettings();
                            oTabItem.Content = oUserSettings;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_START_LETTERS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20906");
                            seltalor.Settings.DocNoRules oVoucherStartLetters = new Settings.DocNoRules();
                            oTabItem.Content = oVoucherStartLetters;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_ROLE_EDIT:
                        // The form is always rebuilt with the current op type and gstrPara1, so a
                        // request for another role replaces the open one. CloseSpecifyTab can
                        // remove this tab by its ID.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10360");
                            seltalor.Settings.UserRoleEdit oUserPermission = new Settings.UserRoleEdit();
                            oUserPermission.ReceiveData(gintOPType, gstrPara1);
                            oTabItem.Content = oUserPermission;
                            addTab(oTabItem);
                        }
                        else
                        {
                            Settings.UserRoleEdit oUserPermission = new Settings.UserRoleEdit();
                            oUserPermission.ReceiveData(gintOPType, gstrPara1);
                            oTabItem.Content = oUserPermission;
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SYS_PARA_SETTINGS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20902");
                            seltalor.Settings.SysParaSettings oSysParaSettings = new Settings.SysParaSettings();
                            oTabItem.Content = oSysParaSettings;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PRINT_TEMPLATE:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("20904");
                            seltalor.Settings.PrintTemplate oPrintTemplate = new Settings.PrintTemplate();
                            oTabItem.Content = oPrintTemplate;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_SALES_DETAIL:
                        // Parameters are applied when either of the first two is non-null. With
                        // both null, an open tab is left as it is and a new tab gets no
                        // parameters. The purchase details and batch number cases below follow the
                        // same rule.
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("11174");
                            seltalor.Sale.SalesDetail oSalesDetail = new seltalor.Sale.SalesDetail();
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                oSalesDetail.ReceiveData(gstrPara1, gstrPara2);
                            }
                            oTabItem.Content = oSalesDetail;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                seltalor.Sale.SalesDetail oSalesDetail = new seltalor.Sale.SalesDetail();
                                oSalesDetail.ReceiveData(gstrPara1, gstrPara2);
                                oTabItem.Content = oSalesDetail;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_PURCHASE_DETAILS:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("11725");
                            seltalor.Purchase.PurchaseDetails oPurchaseDetails = new seltalor.Purchase.PurchaseDetails();
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                oPurchaseDetails.ReceiveData(gstrPara1, gstrPara2);
                            }
                            oTabItem.Content = oPurchaseDetails;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                seltalor.Purchase.PurchaseDetails oPurchaseDetails = new seltalor.Purchase.PurchaseDetails();
                                oPurchaseDetails.ReceiveData(gstrPara1, gstrPara2);
                                oTabItem.Content = oPurchaseDetails;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_BATCH_NO_LIST:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = gFun.ReadTextFromLanguage("10707");
                            seltalor.Inventory.BatchNoList oBatchNoList = new seltalor.Inventory.BatchNoList();
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                oBatchNoList.ReceiveData(gstrPara1, gstrPara2);
                            }
                            oTabItem.Content = oBatchNoList;
                            addTab(oTabItem);
                        }
                        else
                        {
                            if (gstrPara1 != null || gstrPara2 != null)
                            {
                                seltalor.Inventory.BatchNoList oBatchNoList = new seltalor.Inventory.BatchNoList();
                                oBatchNoList.ReceiveData(gstrPara1, gstrPara2);
                                oTabItem.Content = oBatchNoList;
                            }
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_EMPLOYEE:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            // The header is a fixed literal here, not a language lookup, so it
                            // does not follow the language setting. The roles tab below does the
                            // same.
                            oTabItem.Header = "Employees";
                            seltalor.Settings.Employee oEmployee = new seltalor.Settings.Employee();
                            oTabItem.Content = oEmployee;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                    case gConst.MSG_ID_ROLES:
                        oTabItem = TabIsOpened(mintHandlerMsgID);
                        if (oTabItem == null)
                        {
                            oTabItem = new TabItem();
                            var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                            oTabItem.Style = tabItemStyle;
                            oTabItem.Tag = mintHandlerMsgID;
                            oTabItem.Header = "Roles";
                            seltalor.Settings.UserRoles oUserRoles = new seltalor.Settings.UserRoles();
                            oTabItem.Content = oUserRoles;
                            addTab(oTabItem);
                        }
                        else
                        {
                            tabControl.SelectedItem = oTabItem;
                        }
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception err)
            {
                // An exception from a cast, a lookup or a ReceiveData call shows its message. Tabs
                // already added stay, and a tab built in the failing case but not yet added is
                // dropped.
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Only the message ID is reset. gintOPType and the parameter statics keep this
                // call's values.
                mintHandlerMsgID = -1;
            }
        }

        // 采购金额大于设置金额时，一键生成供应商采购单
        public void CreatePOFromSO(ObservableCollection<seltalor.MyClass.PurchaseToSOClass> col, int intOPType, string strSupplierID = null)
        {
            // Builds a purchase order tab from the adviser's chosen lines. The PO tab is reused
            // when it is open and created otherwise, and in both cases its content is replaced by
            // a new PO loaded from the collection and the supplier ID.
            bool blnIsNew = false;

            try
            {
                TabItem oTabItem = TabIsOpened(gConst.MSG_ID_PO);
                if (oTabItem == null)
                {
                    blnIsNew = true;
                    oTabItem = new TabItem();
                    var tabItemStyle = this.FindResource("TabItemWithCloseButton") as Style;
                    oTabItem.Style = tabItemStyle;
                    // Outside OpenTab mintHandlerMsgID is -1, so this first Tag is replaced below
                    // with MSG_ID_PO, which is what lets TabIsOpened find this tab later.
                    oTabItem.Tag = mintHandlerMsgID;
                }
                else
                {
                    // For an open tab blnIsNew stays false in either branch, so an open order is
                    // replaced whatever op type it had.
                    if ((Purchase.PO.mintOPType == intOPType))
                    {
                        blnIsNew = false;
                    }
                }

                Purchase.PO oPO = new Purchase.PO();
                // The adviser collection goes in as the third argument with the chosen supplier,
                // and the document ID is null because the order is new.
                oPO.ReceiveData(intOPType, null, col, strSupplierID);
                oTabItem.Content = oPO;
                oTabItem.Tag = gConst.MSG_ID_PO;
                // Uses the same title key as OpenTab's OP_TYPE_ADD_FROM_SO case, whatever
                // intOPType is passed.
                oTabItem.Header = gFun.ReadTextFromLanguage("10489");

                if (blnIsNew)
                {
                    addTab(oTabItem);
                }
                else
                {
                    tabControl.SelectedItem = oTabItem;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 关闭
        void TabClose(object sender, ExecutedRoutedEventArgs e)
        {
            // The command's original source is cast to TabItem, so the command has to be raised
            // from a tab. That tab is removed from Items, and its content goes with it.
            TabItem item = (TabItem)e.OriginalSource;
            tabControl.Items.Remove(item);
        }

        // 全部关闭
        void TabCloseAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Keeps tab 0, which the side menu handlers read with Items[0].
            for (int i = tabControl.Items.Count - 1; i >= 1; i--)
            {
                // Removing from the end keeps the indexes of tabs not yet visited valid, and the
                // loop stops before index 0.
                tabControl.Items.RemoveAt(i);
            }
        }

        // 除当前关闭其他
        void TabCloseAllOthers(object sender, ExecutedRoutedEventArgs e)
        {
            // Keeps the tab that raised the command and tab 0, which the side menu handlers read
            // with Items[0].
            TabItem item = (TabItem)e.OriginalSource;

            // Counting down lets RemoveAt run without shifting tabs not yet checked, and reference
            // comparison finds the tab that raised the command. Example: with tabs 0, A, B and C
            // and B raising it, C and A are removed, and 0 and B remain.
            for (int i = tabControl.Items.Count - 1; i >= 1; i--)
            {
                if (tabControl.Items[i] != item)
                {
                    tabControl.Items.RemoveAt(i);
                }
            }
        }

        // 指定关闭菜单（比如用户权限或角色权限修改后在权限编辑标签页点保存，则先仅关闭当前标签页）
        public void CloseSpecifyTab(int intHandlerMsgID)
        {
            try
            {
                // Starts at index 1, so tab 0 is never removed, and stops after the first tab with
                // that Tag. OpenTab and CreatePOFromSO check for an open tab before adding one, so
                // there is one tab per ID. The int cast needs every Tag from index 1 on to be an
                // int.
                for (int i = 1; i <= tabControl.Items.Count - 1; i++)
                {
                    if ((int)((TabItem)tabControl.Items[i]).Tag == intHandlerMsgID)
                    {
                        tabControl.Items.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 刷新商品信息列表
        public void RefreshDatagridInGoods(int intHandlerMsgID)
        {
            TabItem oTabItem = null;

            try
            {
                // The first tab whose Tag equals the given ID has its content cast to Goods and
                // refreshed with both arguments true. The caller must pass the goods list ID: any
                // other tab's content fails the cast, and the error is shown. With no such tab
                // open, nothing happens.
                for (int i = 1; i <= tabControl.Items.Count - 1; i++)
                {
                    oTabItem = (TabItem)tabControl.Items[i];
                    if ((int)oTabItem.Tag == intHandlerMsgID)
                    {
                        ((seltalor.GoodsFolder.Goods)oTabItem.Content).RefreshDatagrid(true, true);
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 添加Tab标签
        public void addTab(TabItem oTabItem)
        {
            // Adding and then selecting makes the new tab active at once. Callers set Tag before
            // this, so TabIsOpened can find the tab later.
            tabControl.Items.Add(oTabItem);
            tabControl.SelectedItem = oTabItem;
        }

        // 尚未使用的方法
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion

        #region 退出软件
        // 退出
        private void btnExitSys_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        #endregion
     
        #region 菜单展开或收起
        // 展开菜单
        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            // The handler only swaps which of the two buttons shows. The menu's width reaches the
            // layout through GridMenu_SizeChanged.
            ButtonOpenMenu.Visibility = Visibility.Collapsed;
            ButtonCloseMenu.Visibility = Visibility.Visible;
        }

        private void ButtonCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            ButtonOpenMenu.Visibility = Visibility.Visible;
            ButtonCloseMenu.Visibility = Visibility.Collapsed;
        }

        private void GridTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        // 菜单宽度更改时
        private void GridMenu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The left margin of the main area follows the menu's new width, so the tab area
            // starts where the menu ends. The top margin is fixed at 80 and the right and bottom
            // margins at 0.
            gridMain.Margin = new Thickness(e.NewSize.Width, 80, 0, 0);
        }

        // 展开后的菜单 start
        private void lsvitemSales_Selected(object sender, RoutedEventArgs e)
        {
            // Tab 0 is the shared home page. Each side-menu handler puts a new module page into
            // it, replacing the previous one, sets its title and selects it. It is read by index,
            // so tab 0 must exist; TabIsOpened and the close-all commands skip it.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            // The content is cleared before the new page is created, so the old page leaves the
            // tab first.
            tabItem.Content = null;
            seltalor.Sale.SaleMain oSaleMain = new Sale.SaleMain();
            tabItem.Content = oSaleMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20404");
            tabControl.SelectedItem = tabItem; 
        }

        private void lsvitemParchase_Selected(object sender, RoutedEventArgs e)
        {
            // Same steps as the sales handler, with the purchase home page and its title key.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            tabItem.Content = null;
            seltalor.Purchase.PurchaseMain oPurchaseMain = new Purchase.PurchaseMain();
            tabItem.Content = oPurchaseMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20405");
            tabControl.SelectedItem = tabItem; 
        }

        private void lsvitemDataBoard_Selected(object sender, RoutedEventArgs e)
        {
            
        }

        private void lsvitemInventory_Selected(object sender, RoutedEventArgs e)
        {
            // Same steps as the sales handler, with the inventory home page.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            tabItem.Content = null;
            seltalor.Inventory.InventoryMain oInventoryMain = new Inventory.InventoryMain();
            tabItem.Content = oInventoryMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20406");
            tabControl.SelectedItem = tabItem; 
        }

        private void lsvitemSettings_Selected(object sender, RoutedEventArgs e)
        {
            // Same steps as the sales handler, with the settings home page.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            tabItem.Content = null;
            seltalor.Settings.SettingsMain oSettingsMain = new Settings.SettingsMain();
            tabItem.Content = oSettingsMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20433");
            tabControl.SelectedItem = tabItem; 
        }

        // end
        #endregion

        #region 菜单页按钮
        /// <summary>
        /// Adds a button to a menu home page that opens a screen through OpenTab (op type -1 for
        /// lists and reports, OP_TYPE_ADD for a new document). A button the user may not use is
        /// not added.
        /// </summary>
        public static void AddMenuButton(Panel oPanel, string strText, int intMsgID, int intOPType = -1, bool blnVisible = true)
        {
            // When blnVisible is false no button is created, so the panel holds only the buttons
            // the caller allowed. IsAllowed gives that value from a permission flag.
            if (!blnVisible) return;
            Button oButton = new Button() { Content = strText, MinWidth = 150, Height = 40, Margin = new Thickness(5) };
            // The lambda captures intMsgID and intOPType, so each button keeps the values it was
            // added with. Menu buttons usually pass -1, which OpenTab treats per case, for example
            // as add in the internal receipt case.
            oButton.Click += (sender, e) =>
            {
                // Window.GetWindow finds the window that hosts the button, and the cast needs that
                // window to be a MainWindow; if it is not, the cast throws and the message is
                // shown. The click's own sender and args are passed on, so OpenTab marks this
                // click as handled.
                try
                {
                    ((MainWindow)Window.GetWindow(oButton)).OpenTab(sender, e, intMsgID, intOPType);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            };
            oPanel.Children.Add(oButton);
        }

        /// <summary>
        /// Adds a button to a menu home page that shows a dialog window.
        /// </summary>
        public static void AddMenuButton(Panel oPanel, string strText, Func<Window> funCreateWindow, bool blnVisible = true)
        {
            if (!blnVisible) return;
            Button oButton = new Button() { Content = strText, MinWidth = 150, Height = 40, Margin = new Thickness(5) };
            oButton.Click += (sender, e) =>
            {
                try
                {
                    // The factory is called on every click, so each click opens a new window
                    // instance. ShowDialog blocks until that window closes, with the button's
                    // window as its owner.
                    Window oWindow = funCreateWindow();
                    oWindow.Owner = Window.GetWindow(oButton);
                    oWindow.ShowDialog();
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            };
            oPanel.Children.Add(oButton);
        }

        /// <summary>
        /// An admin may use everything; otherwise the permission flag decides (1 = allowed).
        /// </summary>
        public static bool IsAllowed(int intFlag)
        {
            // Worked cases: no user gives false; IsAdmin 1 gives true whatever the flag; IsAdmin 0
            // gives true for flag 1 and false for flag 0 or 2.
            return gVar.gUser != null && (gVar.gUser.IsAdmin == 1 || intFlag == 1);
        }
        #endregion

        #region TabIsOpened
        /// <summary>
        /// 判断标签页是否已被打开
        /// </summary>
        /// <param name="intTag"></param>
        /// <returns></returns>
        public TabItem TabIsOpened(int intTag)
        {
            TabItem oTabItem = null;
            TabItem oTabItemTemp = null;

            // Scans from index 1, so tab 0, the home page, is never returned. Returns the first
            // tab whose int Tag equals intTag, or null when none does or only tab 0 exists;
            // OpenTab takes null to mean it must create the tab.
            for (int i = 1; i <= tabControl.Items.Count - 1; i++)
            {
                oTabItem = (TabItem)tabControl.Items[i];

                if ((int)oTabItem.Tag == intTag)
                {
                    oTabItemTemp = oTabItem;
                    break;
                }
            }

            return oTabItemTemp;
        }
        #endregion

        private void lsvCashFlow_Selected(object sender, RoutedEventArgs e)
        {
            // Same steps as the sales handler, with the funds home page.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            tabItem.Content = null;
            seltalor.Finance.FundsMain oFundsMain = new Finance.FundsMain();
            tabItem.Content = oFundsMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20407");
            tabControl.SelectedItem = tabItem; 
        }

        // 加载后默认选中销售菜单
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Raising the Selected routed event on the sales entry runs lsvitemSales_Selected,
            // which fills tab 0 with the sales home page at start-up. The event is raised even
            // when Permission has collapsed the sales entry. Dispatcher.Invoke runs the call on
            // the UI thread, where Loaded already runs.
            lsvitemSales.Dispatcher.Invoke(new System.Action(() =>
            {
                lsvitemSales.RaiseEvent(new RoutedEventArgs(ListBoxItem.SelectedEvent));
            }));
        }

        private void lsvBaseData_Selected(object sender, RoutedEventArgs e)
        {
            // Same steps as the sales handler, with the base data home page.
            TabItem tabItem = (TabItem)tabControl.Items[0];
            tabItem.Content = null;
            seltalor.BaseDataFolder.BaseDataMain oBaseDataMain = new BaseDataFolder.BaseDataMain();
            tabItem.Content = oBaseDataMain;
            tabItem.Header = gFun.ReadTextFromLanguage("20408");
            tabControl.SelectedItem = tabItem; 
        }

        private void spCurShop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lsvitemHome_Selected(object sender, RoutedEventArgs e)
        {

        }

        // 修改密码
        private void btnModifyPSW_Click(object sender, RoutedEventArgs e)
        {
            // The password dialog is modal and owned by this window, so the main window waits
            // until it closes.
            Settings.ModifyPSWWindow oModifyPSW = new Settings.ModifyPSWWindow();
            oModifyPSW.Owner = Window.GetWindow(this);
            oModifyPSW.ShowDialog();
        }

        private void imgSupport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Window.GetWindow(this) returns this window. The call passes no op type or
                // parameters, so the tech-support tab is created once and later only reselected.
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, gConst.MSG_ID_TECH_SUPPORT);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 申请产品授权序列号
        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Errors from sysFun.BuyNow are shown as messages and do not reach the caller.
                sysFun.BuyNow();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// 强制中英文切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLanguageChange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips between two languages using the stored choice. Simplified Chinese goes to
                // English, and any other value, including -1 for a missing key, goes to simplified
                // Chinese.
                int intLastLanguageID = gVar.giniLocal.ReadInt(gConst.INI_LANGUAGE, gConst.INI_DEFAULT, -1);
                if (intLastLanguageID == Const.LANGUAGE_SIMPLIFIED_CHINESE)  // 上次选择的是简体中文
                {
                    intLastLanguageID = Const.LANGUAGE_ENGLISH;     // 强制切换为英文
                }
                else
                {
                    intLastLanguageID = Const.LANGUAGE_SIMPLIFIED_CHINESE;       // 强制切换为简体中文
                }
                gFun.LanguageChange(intLastLanguageID);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnLanguage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               // The flag is cleared before the modal dialog opens, so only a change made while
               // the dialog was open leads to the title rebuild below.
               gVar.NeedRefreshTitle_MainPage = false;
               seltalor.Settings.LanguageSettingsWindow oLanguageSettingsWindow = new seltalor.Settings.LanguageSettingsWindow();
               oLanguageSettingsWindow.Owner = Window.GetWindow(this);
               oLanguageSettingsWindow.ShowDialog();
               if (gVar.NeedRefreshTitle_MainPage)
               {
                   ShowSoftwareName();
               }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnSwithUser_Click(object sender, RoutedEventArgs e)
        {
            // The connection is closed before shutting down. Shutdown returns to this handler, so
            // Process.Start then launches a new instance from the same assembly file, and that
            // instance goes through its own start-up.
            MysqlClass.CloseCnn();

            Application.Current.Shutdown();
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The connection is closed before the temp clean-up. e.Cancel is never set, so the
                // window closes even after an error message.
                MysqlClass.CloseCnn();

                DeleteTempFolder();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 关于软件信息
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            // The about dialog is modal and owned by this window.
            Settings.VersionWindow oVersionWindow = new Settings.VersionWindow();
            oVersionWindow.Owner = Window.GetWindow(this);
            oVersionWindow.ShowDialog();
        }
    }
}
