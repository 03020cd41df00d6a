/*
 * Lets the user download a goods import workbook laid out for the current settings, and then load
 * a filled-in workbook into the goods tables. The download opens the bundled Excel template
 * through Office interop, shows or hides columns for barcode, single or multiple specs, double
 * units and user-defined fields, and adds two columns per warehouse. It then saves the template,
 * copies it to a path the user picks and leaves the copy open in Excel. The import reads rows
 * through ExcelHelper, checks them in IsValid, groups multi-spec rows in HandelGroupID, and writes
 * each row and its per-warehouse initial quantities in InsertToDB and InsertInitialData,
 * committing or rolling back one transaction at the end. The spec-type check boxes feed the static
 * mlstSpecType list, and a static flag marks a running import so that closing the window can raise
 * the global cancel flag the row loops poll.
 */
using System;
using System.IO;
using System.Data;
using System.Windows;
using seltalor.MyClass;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Windows.Controls;
using System.Collections;
using System.Globalization;
using System.Collections.ObjectModel;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using XlHAlign = Microsoft.Office.Interop.Excel.XlHAlign;

using Microsoft.Win32;
namespace seltalor.GoodsFolder
{
    public partial class GoodsImportWindow : Window
    {
        /// <summary>
        /// Has the same shape as DependencyObject.SetValue, so the progress bar's SetValue can be
        /// wrapped and passed to Dispatcher.Invoke together with the dependency property and the
        /// new value.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, object value);

        /// <summary>
        /// Bound to progressBar.SetValue at the start of each import, and ShowProgressBar invokes
        /// it, so it must be bound before any progress update. Being static, it holds the bar of
        /// whichever window instance last started an import.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Static, so it is shared by every instance of this window. LoadSpecTypeFromDB clears and
        /// refills it, and its IsChecked flags, not the check boxes themselves, are what
        /// GetTotalCheckedSpecType and SetMultiSpecName read.
        /// </summary>
        static ObservableCollection<SpecTypeClass> mlstSpecType = new ObservableCollection<SpecTypeClass>();
        /// <summary>
        /// True only while btnImport_Click runs; Window_Closing reads it to decide whether to ask
        /// before closing.
        /// </summary>
        static bool mblnIsImportingData = false;

        public GoodsImportWindow()
        {
            // The XAML controls must exist before InitCtrls and LoadSpecTypeFromDB touch them. The
            // shared connection is closed before the loads and again in finally, whether or not a
            // load throws.
            try
            {
                InitializeComponent();
                InitCtrls();

                //0.关闭数据库连接
                MysqlClass.CloseCnn();

                //加载规格类型
                LoadSpecTypeFromDB();

                //不是去导出数据
                mblnIsImportingData = false;

                // Clears any cancel request left over from an earlier run. IsValid stops at once
                // when this flag is set, so a stale true would end the next import before it
                // starts.
                gVar.gblnNeedToCancelImportGoods = false;

                //-------------------------------------------------
                if (gVar.glstWarehouse.Count <= 0)
                {
                    // Warehouses are loaded into the global list only when it is empty; an already
                    // filled list is reused as it stands.
                    sysFun.LoadWarehouseFromDB();
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                //0.关闭数据库连接
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        ///  初始化控件
        /// </summary>
        private void InitCtrls()
        {
            // The double-units check box is offered only when the system parameter enables double
            // units. When it is collapsed the user cannot tick it, and btnDownload_Click reads its
            // IsChecked state to decide the double-unit columns.
            try
            {
                //一单双位
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    this.chkDoubleUnits.Visibility = Visibility.Visible;
                }
                else
                {
                    this.chkDoubleUnits.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through Window_Closing, which asks first if an import is running.
            this.Close();
        }

        /// <summary>
        /// 加载规格类型
        /// </summary>
        private void LoadSpecTypeFromDB(bool blnNeedKeepOldCheck = false)
        {
            try
            {
                // Rebuilds both the check-box panel and mlstSpecType from goods_spec_type for the
                // current owner, ordered by spec_type_id, so each box and its list entry carry the
                // same id. Both are cleared first, so a second call replaces the entries rather
                // than adding to them.
                DataTable dt = new DataTable();
                dt = MysqlClass.GetDataTable("select * from goods_spec_type where owner_id=" + gVar.gstrOwnerID + " order by spec_type_id");
                spSpecType.Children.Clear();
                mlstSpecType.Clear();
                // The multi-spec switch is shown only when at least one spec type exists; with no
                // rows there is nothing to pick, so it is collapsed.
                if (dt.Rows.Count > 0)
                {
                    chkMultiSpec.Visibility = Visibility.Visible;

                    foreach (DataRow dr in dt.Rows)
                    {
                        CheckBox chk = new CheckBox();
                        // These handlers keep the matching list entry's IsChecked in step with the
                        // box, finding the entry through the spec type id stored in Tag.
                        chk.Checked += new RoutedEventHandler(chkSpecType_Checked);
                        chk.Unchecked += new RoutedEventHandler(chkSpecType_Unchecked);
                        chk.Tag = dr["spec_type_id"].ToString();
                        chk.Content = dr["spec_type_name"].ToString();
                        chk.FontSize = 15;
                        chk.Margin = new System.Windows.Thickness(10, 0, 0, 0);
                        chk.IsChecked = false;
                        spSpecType.Children.Add(chk);

                        SpecTypeClass oModel = new SpecTypeClass();
                        oModel.SpecTypeID = dr["spec_type_id"].ToString();
                        oModel.SpecTypeName = dr["spec_type_name"].ToString();
                        mlstSpecType.Add(oModel);
                    }
                }
                else
                {
                    chkMultiSpec.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 获得选择的总数
        /// </summary>
        /// <returns></returns>
        private int GetTotalCheckedSpecType()
        {
            // Counts checked entries in the shared list rather than the visible boxes, so the
            // result is only right while the Checked and Unchecked handlers keep the two in step.
            int i = 0;
            int intCount = 0;
            for (i = 0; i < mlstSpecType.Count; i++)
            {
                if (mlstSpecType[i].IsChecked)
                {
                    intCount++;
                }
            }
            return intCount;
        }


        /// <summary>
        /// 规格类型选择改变
        /// </summary>
        private void chkSpecType_Checked(object sender, RoutedEventArgs e)
        {
            int i;
            CheckBox chkSpecType = sender as CheckBox;
            string strSpecTypeID = chkSpecType.Tag.ToString();
            // The count is taken before this box is recorded in the list, so if it already equals
            // the maximum, this tick would go past it. For example, with the maximum already
            // ticked, ticking one more shows message 30075 and unticks the box again. Unticking
            // fires chkSpecType_Unchecked, which only sets the matching entry to false.
            if (GetTotalCheckedSpecType() >= gConst.MAX_ALLOWED_QTY_SPEC_TYPE)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30075"));
                chkSpecType.IsChecked = false;
                return;
            }
            // Updates the first entry whose id compares equal to the Tag id and stops there.
            for (i = 0; i < mlstSpecType.Count; i++)
            {
                if (String.Compare(mlstSpecType[i].SpecTypeID, strSpecTypeID) == 0)
                {
                    mlstSpecType[i].IsChecked = true;
                    break;
                }
            }
        }

        private void chkSpecType_Unchecked(object sender, RoutedEventArgs e)
        {
            int i;
            CheckBox chkSpecType = sender as CheckBox;
            string strSpecTypeID = chkSpecType.Tag.ToString();
            // Clears the flag on the entry whose id matches the box's Tag; an id with no entry
            // changes nothing.
            for (i = 0; i < mlstSpecType.Count; i++)
            {
                if (String.Compare(mlstSpecType[i].SpecTypeID, strSpecTypeID) == 0)
                {
                    mlstSpecType[i].IsChecked = false;
                    break;
                }
            }
        }

        private void chkMultiSpec_Checked(object sender, RoutedEventArgs e)
        {
            // Shows the panel of spec-type boxes only while multi-spec is ticked. Hiding it leaves
            // the flags in mlstSpecType as they were, and btnDownload_Click reads them only when
            // multi-spec is ticked.
            this.spMultiSpec.Visibility = Visibility.Visible;
        }

        private void chkMultiSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spMultiSpec.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 初始化excel的基础单元格
        /// </summary>
        private void CreateInitialDataCollumn(Worksheet oSheet, bool blnDoubleUnits)
        {
            // Adds two columns per valid warehouse of the owner, in warehouse_id order. Row 3
            // holds the warehouse name, merged over the pair and centred, and row 4 holds two bold
            // headers from texts 10544 and 21135. The reader runs on MysqlClass.Connection and is
            // closed in finally whether or not a cell write throws.
            string strField;
            MySqlDataReader oMySqlDataReader = null;
            try
            {
                //2.2 按仓库创建列标题
                oMySqlDataReader = new MySqlCommand("select warehouse_name from warehouse where is_valid=1 and owner_id=" + gVar.gstrOwnerID + " order by warehouse_id", MysqlClass.Connection).ExecuteReader();
                // Column 28 is AB, just right of the last user-defined column AA. Each warehouse
                // moves the index on by two, so two warehouses fill AB:AC and AD:AE.
                int colIndex = 28;
                while (oMySqlDataReader.Read())
                {
                    //创建仓库名
                    oSheet.Cells[3, colIndex] = oMySqlDataReader["warehouse_name"].ToString();
                    Microsoft.Office.Interop.Excel.Range oRange = oSheet.Range[oSheet.Cells[3, colIndex], oSheet.Cells[3, colIndex + 1]];
                    // Turning alerts off keeps Excel from stopping for a prompt while the two
                    // cells are merged.
                    oRange.Application.DisplayAlerts = false;
                    oRange.MergeCells = true;
                    oRange.HorizontalAlignment = XlHAlign.xlHAlignCenter;


                    //开始创建列标题名称
                    strField = gFun.ReadTextFromLanguage("10544");
                    // In double-units mode, text 21161 is appended to the first header of each
                    // pair.
                    if (blnDoubleUnits)
                    {
                        strField = strField + gFun.ReadTextFromLanguage("21161");
                    }
                    oSheet.Cells[4, colIndex] = strField;
                    oSheet.Cells[4, colIndex].Font.Bold = true;

                    //创建列标题名称
                    oSheet.Cells[4, colIndex + 1] = gFun.ReadTextFromLanguage("21135");
                    oSheet.Cells[4, colIndex + 1].Font.Bold = true;
                    colIndex = colIndex + 2;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                if (oMySqlDataReader != null)
                {
                    if (!oMySqlDataReader.IsClosed)
                    {
                        oMySqlDataReader.Close();
                    }
                    oMySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// 设置多规格规格名称
        /// </summary>
        private void SetMultiSpecName(Worksheet oSheet)
        {
            int i;
            int j = 1;
            try
            {
                for (i = 0; i < mlstSpecType.Count; i++)
                {
                    if (mlstSpecType[i].IsChecked)
                    {
                        switch (j)
                        {
                            case 1:
                                oSheet.Cells[4, "H"].value = "*" + mlstSpecType[i].SpecTypeName;
                                break;
                            case 2:
                                oSheet.Cells[4, "I"].value = "*" + mlstSpecType[i].SpecTypeName;
                                break;
                            case 3:
                                oSheet.Cells[4, "J"].value = "*" + mlstSpecType[i].SpecTypeName;
                                break;
                        }
                        j = j + 1;
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // blnNeedToNotReleaseResource becomes true only once the copied workbook is open for
            // the user. Until then, any return or exception lets finally kill the Excel process
            // started here.
            bool blnMultiSpec = false;
            bool blnDoubleUnits = false;
            bool blnNeedToNotReleaseResource = false;

            Microsoft.Office.Interop.Excel.Application oExcel = null;
            Microsoft.Office.Interop.Excel.Workbook oExceWorkbook;
            Microsoft.Office.Interop.Excel.Sheets sheets;
            Microsoft.Office.Interop.Excel.Worksheet oSheet;

            int intSpecTypeCount = 0;
            string strDestFileName = null;

            try
            {
                // The button stays disabled and the wait cursor stays on for the whole run;
                // finally restores both on every exit path.
                btnDownload.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Returns before any Excel object is created, so finally has no process to kill.
                if (!ExcelHelper.HasInstalledMsOffice())
                {
                    return;
                }

                //一、判断是否多规格
                if (chkMultiSpec.IsChecked == true)
                {
                    blnMultiSpec = true;
                    intSpecTypeCount = GetTotalCheckedSpecType();
                    // Rechecks the limit and also refuses zero ticked types, because the switch
                    // below lays out only one to three spec columns.
                    if (intSpecTypeCount > gConst.MAX_ALLOWED_QTY_SPEC_TYPE)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30075"));
                        return;
                    }
                    if (intSpecTypeCount == 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30076"));
                        return;
                    }
                }
                else
                {
                    blnMultiSpec = false;
                }

                //是否启用了一单双位
                if (chkDoubleUnits.IsChecked == true)
                {
                    blnDoubleUnits = true;
                }
                else
                {
                    blnDoubleUnits = false;
                }

                //2.把模板复制到一个指定的目录去(打开excel)
                oExcel = new Microsoft.Office.Interop.Excel.Application();
                // Alerts stay off for this Excel session so dialogs do not interrupt the automated
                // edits and saves.
                oExcel.Application.DisplayAlerts = false;
                object missing = System.Reflection.Missing.Value;
                string strTemplateFilePath = ExcelHelper.GetImportTemplateName(gConst.TEMPLATE_IMPORT_ITEMS);
                // A null template name stops here. The Excel instance just started is then killed
                // in finally.
                if (strTemplateFilePath == null)
                {
                    return;
                }
                // The template sits under the application folder in Resources\Template, inside a
                // subfolder named by ExcelHelper.GetPrintTemplateFolderName.
                string strTemplateFullName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName() + "\\" + strTemplateFilePath;
                oExceWorkbook = oExcel.Workbooks.Open(strTemplateFullName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                sheets = oExceWorkbook.Worksheets;
                // Edits go into the first worksheet of the template workbook itself, which is
                // saved in place below. Every column touched here is set shown or hidden on both
                // branches, so the visibility left by an earlier save does not carry over.
                oSheet = (Worksheet)sheets.get_Item(1);  //第一个Sheet
                //2.1 条码列
                if (gVar.SysPara.EnabledBarcode)
                {
                    oSheet.Range["B:B", missing].EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.Range["B:B", missing].EntireColumn.Hidden = true;
                }

                //2.2 处理单规格
                if (!blnMultiSpec)
                {
                    oSheet.Range["G:G", missing].EntireColumn.Hidden = false;
                    oSheet.Range["H:J", missing].EntireColumn.Hidden = true;
                }
                else
                {
                    oSheet.Range["G:G", missing].EntireColumn.Hidden = true;
                    switch (intSpecTypeCount)
                    {
                        case 1:
                            oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                            oSheet.Range["I:I", missing].EntireColumn.Hidden = true;
                            oSheet.Range["J:J", missing].EntireColumn.Hidden = true;
                            break;
                        case 2:
                            oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                            oSheet.Range["I:I", missing].EntireColumn.Hidden = false;
                            oSheet.Range["J:J", missing].EntireColumn.Hidden = true;
                            break;
                        case 3:
                            oSheet.Range["H:H", missing].EntireColumn.Hidden = false;
                            oSheet.Range["I:I", missing].EntireColumn.Hidden = false;
                            oSheet.Range["J:J", missing].EntireColumn.Hidden = false;
                            break;
                        // A count above three returns before anything is saved, and finally kills
                        // Excel.
                        default:
                            return;
                    }
                    // Writes the ticked type names into the row-4 headers of the spec columns just
                    // shown.
                    SetMultiSpecName(oSheet);
                }

                //2.3 处理一单双位
                if (blnDoubleUnits)
                {
                    oSheet.Range["L:M", missing].EntireColumn.Hidden = false;
                    oSheet.Range["Q:S", missing].EntireColumn.Hidden = false;
                }
                else
                {
                    oSheet.Range["L:M", missing].EntireColumn.Hidden = true;
                    oSheet.Range["Q:S", missing].EntireColumn.Hidden = true;
                }

                //2.4 处理自定义
                oSheet.Range["W:AA", missing].EntireColumn.Hidden = true;
                // Columns W to AA have just been hidden. Each enabled field's column is shown
                // again and its row-4 header set to the configured name; with the master switch
                // off, all five stay hidden.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        oSheet.Range["W:W", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[4, "W"].value = gVar.SysPara.GoodsUDFName1;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        oSheet.Range["X:X", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[4, "X"].value = gVar.SysPara.GoodsUDFName2;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        oSheet.Range["Y:Y", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[4, "Y"].value = gVar.SysPara.GoodsUDFName3;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        oSheet.Range["Z:Z", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[4, "Z"].value = gVar.SysPara.GoodsUDFName4;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        oSheet.Range["AA:AA", missing].EntireColumn.Hidden = false;
                        oSheet.Cells[4, "AA"].value = gVar.SysPara.GoodsUDFName5;
                    }
                }
                //3.4 自动创建数据表格
                CreateInitialDataCollumn(oSheet, blnDoubleUnits);
                //3.5 保存模板
                oExceWorkbook.Save();
                //3.6关闭创建excel
                oExceWorkbook.Close(false, missing, missing);
                // The template file now holds this run's layout and has been closed without a
                // second save; the references are dropped before the file is copied.
                oSheet = null;
                oExceWorkbook = null;

                // 4.1获取默认文件名称
                string strDestFileName2 = strTemplateFilePath.Substring(0, strTemplateFilePath.LastIndexOf("."));
                // The suggested name is the template name up to its last dot, plus the text from
                // gFun.GetCurTimeStr, plus .xlsx. For a template named Goods.xlsx it becomes Goods
                // followed by the time text and .xlsx.
                strDestFileName2 = strDestFileName2 + gFun.GetCurTimeStr(false) + ".xlsx";
                SaveFileDialog oSaveFileDialog = new SaveFileDialog();
                oSaveFileDialog.Title = gFun.ReadTextFromLanguage("10543");
                oSaveFileDialog.FileName = strDestFileName2;
                oSaveFileDialog.DefaultExt = ".xlsx";
                oSaveFileDialog.Filter = "Excel|*.xlsx";
                // Cancelling the dialog returns before any copy is made, and finally kills the
                // Excel instance.
                if (oSaveFileDialog.ShowDialog() == true)
                {
                    strDestFileName = oSaveFileDialog.FileName.ToString();
                }
                else
                {
                    return;
                }
                //4.3把复制的文件放到本地磁盘目录
                System.IO.File.Copy(strTemplateFullName, strDestFileName, true);
                // The saved template has been copied over any existing file at the chosen path.
                // The copy is now opened in a visible Excel window for the user to fill in, and
                // setting the flag below keeps finally from killing this Excel process.
                oExcel.Visible = true;
                oExceWorkbook = oExcel.Workbooks.Open(strDestFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                sheets = oExceWorkbook.Worksheets;
                oSheet = (Worksheet)sheets.get_Item(1);
                blnNeedToNotReleaseResource = true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                btnDownload.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
                //以下代码针对导出失败，没有一直杀不掉excel的进程
                if (oExcel != null)
                {
                    // Excel is killed on every path except the successful hand-off to the user.
                    if (!blnNeedToNotReleaseResource)
                    {
                        ExcelHelper.KillProcess(oExcel);
                    }
                }
            }
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string strFilePath = ExcelHelper.OpenExcelDialog();
                // A null result from the dialog leaves the text box as it was.
                if (strFilePath != null)
                {
                    txtFilePath.Text = strFilePath;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 开始导入
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is read from the text box, so a typed path works as well as a picked
                // one. An empty box stops with message 30077.
                string strFilePath = txtFilePath.Text;
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                //1.导入
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                this.ShowProgressBar(0);

                ObservableCollection<GoodsExcel> colGoods = MyClass.ExcelHelper.ImportGoodsFromExcel(strFilePath);
                // A null result returns here without a message, while an empty collection shows
                // 30078; both leave the bar at 0.
                if (colGoods == null)
                {
                    ShowProgressBar(0);
                    return;
                }
                if (colGoods.Count <= 0)
                {
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30078"));
                    return;
                }

                //2.验证数据合法性
                if (!IsValid(colGoods))
                {
                    ShowProgressBar(0);
                    return;
                }

                // Progress jumps to 70 after validation, and InsertToDB then raises it row by row
                // up to 100.
                this.ShowProgressBar(70);
                //3.把数据插入到数据中去
                if (InsertToDB(colGoods))
                {
                    gVar.NeedRefreshGoods_Goods = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
                //4.看是不是中途取消了
                if (gVar.gblnNeedToCancelImportGoods)
                {
                    // A cancel raised during InsertToDB is reported once that method has rolled
                    // back. A cancel during IsValid makes it return false, which ends the method
                    // earlier without this message.
                    ShowProgressBar(0);
                    MessageBox.Show(gFun.ReadTextFromLanguage("30079"));
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                // Resetting the cancel flag and the importing flag on every exit means the next
                // import and the next close start from a cleared state.
                gVar.gblnNeedToCancelImportGoods = false;
                mblnIsImportingData = false;
                btnImport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        /// <summary>
        /// 创建商品组并写入组ID
        /// </summary>
        private void UpdateGroupID(ObservableCollection<GoodsExcel> colGoods, int intStartIndex, int intEndIndex, string strGoodName)
        {
            int i;
            try
            {
                // Inserts one goods_group row labelled with the given text, then takes the owner's
                // highest group_id as the id of that row and stamps it on the rows from
                // intStartIndex to intEndIndex inclusive. If the insert affects no rows, those
                // rows keep their GroupID, and a null one is written as NULL later.
                if (MysqlClass.ExecuteSQL("insert into goods_group(owner_id,remark) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strGoodName) + ")") > 0)
                {
                    string strGroupID = MysqlClass.GetOneFieldValue("select max(group_id)  as max_id from goods_group where owner_id=" + gVar.gstrOwnerID);
                    for (i = intStartIndex; i <= intEndIndex; i++)
                    {
                        colGoods[i].GroupID = strGroupID;
                    }

                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }


        }
        /// <summary>
        /// 对商品进行组划分
        /// </summary>
        private void HandelGroupID(ObservableCollection<GoodsExcel> colGoods)
        {
            try
            {
                // Runs only when the first row is multi-spec; a file whose first row is
                // single-spec gets no groups at all. Groups are runs of consecutive rows with the
                // same name and model, so two identical runs split by another product become two
                // groups.
                if (int.Parse(colGoods[0].IsMultiSpec) == 1)
                {
                    int i;

                    string strFirstGoodsName = colGoods[0].GoodsName;
                    string strFirstGoodsModel = colGoods[0].Model;
                    int intSartIndex = 0;
                    int intLastIndex = 0;
                    // Example with rows A, A, B: at i=1 the run grows to index 1. At i=2 the name
                    // changes, so rows 0 to 1 get a group labelled with row 0's code and name, and
                    // a new run starts at 2. Since 2 is the last index, rows 2 to 2 get their own
                    // group at once.
                    for (i = 1; i < colGoods.Count; i++)
                    {
                        string strCurGoodsName = colGoods[i].GoodsName;
                        string strCurGoodsModel = colGoods[i].Model;
                        if (String.Compare(strFirstGoodsName, strCurGoodsName) == 0 && String.Compare(strFirstGoodsModel, strCurGoodsModel) == 0)
                        {
                            intLastIndex = i;
                            // A run that reaches the last row is closed here and labelled with the
                            // last row's code and name.
                            if (i == colGoods.Count - 1)
                            {
                                UpdateGroupID(colGoods, intSartIndex, intLastIndex, colGoods[i].GoodsCode + "/" + colGoods[i].GoodsName);
                            }
                        }
                        else
                        {
                            UpdateGroupID(colGoods, intSartIndex, intLastIndex, colGoods[intSartIndex].GoodsCode + "/" + colGoods[intSartIndex].GoodsName);
                            strFirstGoodsName = strCurGoodsName;
                            strFirstGoodsModel = strCurGoodsModel;
                            intSartIndex = i;
                            intLastIndex = i;
                            if (i == colGoods.Count - 1)
                            {
                                UpdateGroupID(colGoods, intSartIndex, intLastIndex, colGoods[i].GoodsCode + "/" + colGoods[i].GoodsName);
                            }
                        }
                    }
                    // The loop body never runs for a single row, so that row's group is created
                    // here.
                    if (colGoods.Count == 1)
                    {
                        UpdateGroupID(colGoods, 0, 0, colGoods[0].GoodsCode + "/" + colGoods[0].GoodsName);
                    }

                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 是否每个条码都合法
        /// </summary>
        private bool IsValid(ObservableCollection<GoodsExcel> colGoods)
        {
            int i;
            bool blnIsValid = true;
            bool blnFind = false;
            try
            {
                // Stops at the first failing row with one message and returns false; a cancel
                // request also returns false, without a message. The loop also notes whether any
                // row has a non-null barcode, which decides whether the duplicate check below
                // runs.
                for (i = 0; i < colGoods.Count; i++)
                {
                    if (gVar.gblnNeedToCancelImportGoods)
                    {
                        blnIsValid = false;
                        break;
                    }

                    //1.检查商品编码
                    if (colGoods[i].GoodsCode == null || colGoods[i].GoodsCode.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30065"));
                        blnIsValid = false;
                        break;
                    }
                    //2.检查基本单位
                    if (colGoods[i].SmallUnitName == null || colGoods[i].SmallUnitName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30067"));
                        blnIsValid = false;
                        break;
                    }

                    //3.检查换算比例
                    if (colGoods[i].BigUnitName != null && colGoods[i].ConversionRate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30069"));
                        blnIsValid = false;
                        break;
                    }

                    //4.是否有一个条码不为空
                    if (!blnFind && colGoods[i].Barcode != null)
                    {
                        blnFind = true;
                    }
                }
                //5.如果存在条码，检查是否重复
                if (blnFind)
                {
                    // Duplicates are looked for only within the file, among non-empty barcodes,
                    // and the message names the first barcode that repeats. Clashes with barcodes
                    // already stored are caught later, in InsertToDB.
                    Hashtable oHashtable = new Hashtable();
                    for (i = 0; i < colGoods.Count; i++)
                    {
                        if (colGoods[i].Barcode != null && colGoods[i].Barcode.Length > 0)
                        {
                            if (oHashtable.Contains(colGoods[i].Barcode))
                            {
                                blnIsValid = false;
                                MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + colGoods[i].Barcode);
                                break;
                            }
                            else
                            {
                                oHashtable.Add(colGoods[i].Barcode, colGoods[i].Barcode);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            // An exception is shown but does not change the result, so the method returns whatever
            // had been decided before it.
            return blnIsValid;
        }


        /// <summary>
        /// 添加oMySqlCommand的Parameters
        /// </summary>
        private void AddCmdParameters(MySqlCommand cmd)
        {
            try
            {
                //3.1.1基础字段
                cmd.Parameters.Add("@goods_name", MySqlDbType.VarChar);
                cmd.Parameters.Add("@goods_code", MySqlDbType.VarChar);
                cmd.Parameters.Add("@barcode", MySqlDbType.VarChar);
                cmd.Parameters.Add("@model", MySqlDbType.VarChar);
                cmd.Parameters.Add("@category_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@production_place_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@grade_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@purchase_price", MySqlDbType.VarChar);
                cmd.Parameters.Add("@retail_price", MySqlDbType.VarChar);
                cmd.Parameters.Add("@wholesale_price", MySqlDbType.VarChar);
                cmd.Parameters.Add("@small_unit_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@big_unit_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@unit_conversion_rate", MySqlDbType.VarChar);
                cmd.Parameters.Add("@min_stock", MySqlDbType.VarChar);
                cmd.Parameters.Add("@max_stock", MySqlDbType.VarChar);
                cmd.Parameters.Add("@remark", MySqlDbType.VarChar);
                cmd.Parameters.Add("@supplier_id", MySqlDbType.VarChar);
                cmd.Parameters.Add("@other", MySqlDbType.VarChar);

                //3.1.2 自定义字段
                cmd.Parameters.Add("@udf1", MySqlDbType.VarChar);
                cmd.Parameters.Add("@udf2", MySqlDbType.VarChar);
                cmd.Parameters.Add("@udf3", MySqlDbType.VarChar);
                cmd.Parameters.Add("@udf4", MySqlDbType.VarChar);
                cmd.Parameters.Add("@udf5", MySqlDbType.VarChar);

                //3.1.3多规格
                cmd.Parameters.Add("@is_multi_spec", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec", MySqlDbType.VarChar);

                //3.1.4一单双位相关
                cmd.Parameters.Add("@enabled_double_units", MySqlDbType.VarChar);
                cmd.Parameters.Add("@purchase_price_big_unit", MySqlDbType.VarChar);
                cmd.Parameters.Add("@retail_price_big_unit", MySqlDbType.VarChar);
                cmd.Parameters.Add("@wholesale_price_big_unit", MySqlDbType.VarChar);

                //3.1.5图片
                cmd.Parameters.Add("@small_pic", MySqlDbType.MediumBlob);
                cmd.Parameters.Add("@big_pic", MySqlDbType.MediumBlob);

                //3.1.6组、规格
                cmd.Parameters.Add("@group_id", MySqlDbType.VarChar);

                cmd.Parameters.Add("@has_spec_id_1", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_type_id_1", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_id_1", MySqlDbType.VarChar);

                cmd.Parameters.Add("@has_spec_id_2", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_type_id_2", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_id_2", MySqlDbType.VarChar);

                cmd.Parameters.Add("@has_spec_id_3", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_type_id_3", MySqlDbType.VarChar);
                cmd.Parameters.Add("@spec_id_3", MySqlDbType.VarChar);

                //3.1.7品牌
                cmd.Parameters.Add("@brand_id", MySqlDbType.VarChar);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// 数值字段只允许数字或NULL
        /// </summary>
        private static string SqlNumber(string strValue)
        {
            // Turns text into a numeric SQL literal or the word NULL. A null value or the text
            // NULL gives NULL. Text that parses as a decimal under invariant culture with Float
            // style is written back in invariant form, so 12.50 stays 12.50 and 1e3 becomes 1000.
            // Text that does not parse, such as abc, 1,000 or 12,5, also gives NULL, because Float
            // allows no thousands separator and the decimal point must be a dot.
            decimal decValue;
            if (strValue == null || strValue == "NULL")
            {
                return "NULL";
            }
            if (decimal.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decValue))
            {
                return decValue.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// 向数据库中插入数据
        /// </summary>
        private bool InsertToDB(ObservableCollection<GoodsExcel> colGoods)
        {
            // Imports rows in file order inside one transaction and returns true only if the loop
            // reaches the end without a cancel, a barcode clash, a failed insert or an exception.
            // Rows whose goods code already exists are skipped and not counted, so a file made
            // only of existing codes still commits and reports zero.
            int i, j;
            int intSuccessNum = 0;
            int intProgress;
            string strCategoryID;
            string strProductionPlaceID = null;
            string strGradeID = null;
            string strSmallUnitID;
            string strBigUnitID = null;
            string strSpecID1 = null;
            string strSpecID2 = null;
            string strSpecID3 = null;
            string HasSpecID1 = null;
            string HasSpecID2 = null;
            string HasSpecID3 = null;
            string strField;
            MySqlTransaction trans = null;
            bool blnIsSuccess = true;
            bool blnNeedToUpdateCategoryList = false;
            // This flag marks that the current row's barcode is already stored; it is reset for
            // each row.
            bool blnSpecID1 = false;
            try
            {
                // The stored barcodes are read once, before the transaction begins, and the list
                // is not refreshed, so it holds only barcodes present before this import.
                MysqlClass.CloseCnn();
                //1.获得所有不为空的条码
                DataTable dt = MysqlClass.GetDataTable("SELECT distinct barcode FROM goods WHERE isnull(barcode)=0 and owner_id=" + gVar.gstrOwnerID + " order by barcode asc");
                //2.开始事务
                string strRootCategoryID = GoodsClass.GetRootCategoryID(gVar.gstrOwnerID);
                string strField1;
                // The transaction is begun on MysqlClass.Connection, and finally commits it or
                // rolls it back depending on blnIsSuccess.
                trans = MysqlClass.Connection.BeginTransaction();
                // Group ids are created and stamped on the rows before any goods row is written,
                // so every row of a group carries the same id when it is inserted.
                HandelGroupID(colGoods);

                //循环一个个导入
                for (i = 0; i < colGoods.Count; i++)
                {
                    //1.先看是不是已经取消
                    if (gVar.gblnNeedToCancelImportGoods)
                    {
                        blnIsSuccess = false;
                        break;
                    }
                    //2.检查商品编码是否存在
                    strField = colGoods[i].GoodsCode;
                    // A goods code already stored for this owner skips the row; the import goes on
                    // and the row is not counted.
                    if (MysqlClass.ExistedData("select * from goods where goods_code=" + gFun.SngQuote(strField) + " and owner_id=" + gVar.gstrOwnerID))
                    {
                        continue;
                    }
                    //3.检查条码是否存在
                    blnSpecID1 = false;
                    // Any row whose barcode matches a stored one ends the whole import with
                    // message 30080, so the earlier rows of this run are rolled back as well.
                    for (j = 0; j < dt.Rows.Count; j++)
                    {
                        if (String.Compare(colGoods[i].Barcode, dt.Rows[j]["barcode"].ToString()) == 0)
                        {
                            blnIsSuccess = false;
                            blnSpecID1 = true;
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + colGoods[i].Barcode);
                            break;
                        }
                    }
                    if (blnSpecID1)
                    {
                        break;
                    }
                    //4.1 商品分类检查
                    if (colGoods[i].CategoryName == null || colGoods[i].CategoryName.Length <= 0)
                    {
                        strCategoryID = GoodsClass.GetOtherCategoryID(gVar.gstrOwnerID);
                    }
                    else
                    {
                        strField1 = "select category_id from goods_category where category_name=" + gFun.SngQuote(colGoods[i].CategoryName) + " and owner_id=" + gVar.gstrOwnerID + "  order by level asc limit 0,1";

                        //4.1.1检查分类, 如果已有，则获得分类的strCategoryID
                        strCategoryID = MysqlClass.GetOneFieldValue(strField1);
                        //4.1.2如果没有，则插入到数据库
                        if (strCategoryID == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into goods_category(owner_id,category_name,level,parent_category_id) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[i].CategoryName) + ",1," + strRootCategoryID + ")") > 0)
                            {
                                strCategoryID = MysqlClass.GetOneFieldValue(strField1);
                                if (!blnNeedToUpdateCategoryList)
                                {
                                    blnNeedToUpdateCategoryList = true;
                                }
                            }
                        }
                    }
                    // The id is placed into the statement unquoted, so an id still missing must
                    // become the SQL word NULL.
                    if (strCategoryID == null)
                    {
                        strCategoryID = "NULL";
                    }
                    //4.2 产地检查
                    strProductionPlaceID = null;
                    // Production place follows the same find-or-create pattern by name and owner,
                    // and ends as NULL when the cell is blank or the insert fails.
                    if (colGoods[i].ProductionPlace != null && colGoods[i].ProductionPlace.Length > 0)
                    {
                        //检查产地
                        strField1 = "select id from production_place where name=" + gFun.SngQuote(colGoods[i].ProductionPlace) + " and owner_id=" + gVar.gstrOwnerID + "";
                        strProductionPlaceID = MysqlClass.GetOneFieldValue(strField1);
                        //如果没有，则插入到数据库
                        if (strProductionPlaceID == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into production_place(owner_id,name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[i].ProductionPlace) + ")") > 0)
                            {
                                strProductionPlaceID = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                    }
                    if (strProductionPlaceID == null)
                    {
                        strProductionPlaceID = "NULL";
                    }
                    //4.3等级检查

                    strGradeID = null;
                    // Grade follows the same find-or-create pattern by grade name and owner.
                    if (colGoods[i].Grade != null && colGoods[i].Grade.Length > 0)
                    {
                        //检查等级
                        strField1 = "select grade_id from goods_grade where grade_name=" + gFun.SngQuote(colGoods[i].Grade) + " and owner_id=" + gVar.gstrOwnerID + "";
                        strGradeID = MysqlClass.GetOneFieldValue(strField1);
                        //如果没有，则插入到数据库
                        if (strGradeID == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into goods_grade(owner_id,grade_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[i].Grade) + ")") > 0)
                            {
                                strGradeID = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                    }

                    if (strGradeID == null)
                    {
                        strGradeID = "NULL";
                    }
                    //4.4 计量单位ID
                    strSmallUnitID = null;
                    // When called from btnImport_Click, IsValid has already required a small unit
                    // name, so every row that gets this far runs this lookup or creates the unit.
                    if (colGoods[i].SmallUnitName != null && colGoods[i].SmallUnitName.Length > 0)
                    {
                        strField1 = "select unit_id from unit where unit_name=" + gFun.SngQuote(colGoods[i].SmallUnitName) + " and owner_id=" + gVar.gstrOwnerID;
                        strSmallUnitID = MysqlClass.GetOneFieldValue(strField1);
                        if (strSmallUnitID == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into unit(owner_id,unit_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[i].SmallUnitName) + ")") > 0)
                            {
                                strSmallUnitID = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                    }

                    //5.大单位处理
                    strBigUnitID = null;
                    // The big unit is looked up or created only when the row's double-units field
                    // parses to 1; otherwise it stays NULL even when a big unit name was given.
                    if (colGoods[i].EnabledDoubleUnits != null && int.Parse(colGoods[i].EnabledDoubleUnits) == 1)
                    {
                        if (colGoods[i].BigUnitName != null && colGoods[i].BigUnitName.Length > 0)
                        {
                            strField1 = "select unit_id from unit where unit_name=" + gFun.SngQuote(colGoods[i].BigUnitName) + " and owner_id=" + gVar.gstrOwnerID + "";
                            strBigUnitID = MysqlClass.GetOneFieldValue(strField1);
                            if (strBigUnitID == null)
                            {
                                if (MysqlClass.ExecuteSQL("insert into unit(owner_id,unit_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(colGoods[i].BigUnitName) + ")") > 0)
                                {
                                    strBigUnitID = MysqlClass.GetOneFieldValue(strField1);
                                }
                            }
                        }
                    }
                    if (strBigUnitID == null)
                    {
                        strBigUnitID = "NULL";
                    }
                    // A missing rate becomes the text NULL, which SqlNumber passes on as SQL NULL.
                    if (colGoods[i].ConversionRate == null)
                    {
                        colGoods[i].ConversionRate = "NULL";
                    }
                    //5.6 确定规格
                    //规格最多可以是3个，先处理规格1
                    HasSpecID1 = "0";
                    // For a multi-spec row with a name in spec slot 1, the has-spec flag becomes 1
                    // and the spec id is found by type and name, or created under that type and
                    // read back. The type id goes through SqlNumber, so a non-numeric type id
                    // becomes NULL in the query.
                    if (int.Parse(colGoods[i].IsMultiSpec) == 1 && colGoods[i].SpecName1 != null)
                    {
                        //开始解规
                        HasSpecID1 = "1"; //标志有规格
                        strField1 = "select spec_id from goods_spec where spec_type_id=" + SqlNumber(colGoods[i].SpecTypeID1.ToString()) + " and spec_name=" + gFun.SngQuote(colGoods[i].SpecName1) + " and owner_id=" + gVar.gstrOwnerID;
                        strSpecID1 = MysqlClass.GetOneFieldValue(strField1);
                        if (strSpecID1 == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + SqlNumber(colGoods[i].SpecTypeID1.ToString()) + "," + gFun.SngQuote(colGoods[i].SpecName1) + ")") > 0)
                            {
                                strSpecID1 = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                        colGoods[i].SpecID1 = strSpecID1;
                    }
                    // When the slot is unused, SpecID1 keeps whatever the row already carried;
                    // only a null one becomes NULL.
                    if (colGoods[i].SpecID1 == null)
                    {
                        colGoods[i].SpecID1 = "NULL";
                    }
                    //5.7 确定规格
                    //再处理规格2
                    HasSpecID2 = "0";
                    // Slot 2 repeats the slot 1 steps with the second spec name and type.
                    if (int.Parse(colGoods[i].IsMultiSpec) == 1 && colGoods[i].SpecName2 != null)
                    {
                        //开始解规
                        HasSpecID2 = "1";
                        strField1 = "select spec_id from goods_spec where spec_type_id=" + SqlNumber(colGoods[i].SpecTypeID2.ToString()) + " and spec_name=" + gFun.SngQuote(colGoods[i].SpecName2) + " and owner_id=" + gVar.gstrOwnerID;
                        strSpecID2 = MysqlClass.GetOneFieldValue(strField1);
                        if (strSpecID2 == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + SqlNumber(colGoods[i].SpecTypeID2.ToString()) + "," + gFun.SngQuote(colGoods[i].SpecName2) + ")") > 0)
                            {
                                strSpecID2 = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                        colGoods[i].SpecID2 = strSpecID2;
                    }
                    if (colGoods[i].SpecID2 == null)
                    {
                        colGoods[i].SpecID2 = "NULL";
                    }
                    //5.8 确定规格
                    //最后处理规格3
                    HasSpecID3 = "0";
                    // Slot 3 repeats the same steps with the third spec name and type.
                    if (int.Parse(colGoods[i].IsMultiSpec) == 1 && colGoods[i].SpecName3 != null)
                    {
                        //开始解规
                        HasSpecID3 = "1"; //标志有规格
                        strField1 = "select spec_id from goods_spec where spec_type_id=" + SqlNumber(colGoods[i].SpecTypeID3.ToString()) + " and spec_name=" + gFun.SngQuote(colGoods[i].SpecName3) + " and owner_id=" + gVar.gstrOwnerID;
                        strSpecID3 = MysqlClass.GetOneFieldValue(strField1);
                        if (strSpecID3 == null)
                        {
                            if (MysqlClass.ExecuteSQL("insert into goods_spec(owner_id,spec_type_id,spec_name) values(" + gVar.gstrOwnerID + "," + SqlNumber(colGoods[i].SpecTypeID3.ToString()) + "," + gFun.SngQuote(colGoods[i].SpecName3) + ")") > 0)
                            {
                                strSpecID3 = MysqlClass.GetOneFieldValue(strField1);
                            }
                        }
                        colGoods[i].SpecID3 = strSpecID3;
                    }
                    if (colGoods[i].SpecID3 == null)
                    {
                        colGoods[i].SpecID3 = "NULL";
                    }
                    //5.9 其它问题
                    if (colGoods[i].Barcode == null) { colGoods[i].Barcode = ""; }
                    // Text fields default to empty strings and prices to 0, while id fields
                    // default to the word NULL so SqlNumber writes SQL NULL; the row objects are
                    // changed in place.
                    if (colGoods[i].Model == null) { colGoods[i].Model = ""; }
                    if (colGoods[i].PurchasingPrice == null) { colGoods[i].PurchasingPrice = "0"; }
                    if (colGoods[i].RetailPrice == null) { colGoods[i].RetailPrice = "0"; }
                    if (colGoods[i].WholesalePrice == null) { colGoods[i].WholesalePrice = "0"; }
                    if (colGoods[i].ConversionRate == null) { colGoods[i].ConversionRate = "NULL"; }
                    if (colGoods[i].Remark == null) { colGoods[i].Remark = ""; }
                    if (colGoods[i].Spec == null) { colGoods[i].Spec = ""; }
                    // A missing double-units field defaults to 0 so the int.Parse in the statement
                    // has a value. The multi-spec field gets no default, and an unparsable one
                    // throws, which rolls the import back.
                    if (colGoods[i].EnabledDoubleUnits == null) { colGoods[i].EnabledDoubleUnits = "0"; }
                    if (colGoods[i].PurchasingPriceOfBigUnit == null) { colGoods[i].PurchasingPriceOfBigUnit = "0"; }
                    if (colGoods[i].RetailPriceOfBigUnit == null) { colGoods[i].RetailPriceOfBigUnit = "0"; }
                    if (colGoods[i].WholesalePriceOfBigUnit == null) { colGoods[i].WholesalePriceOfBigUnit = "0"; }
                    if (colGoods[i].GroupID == null) { colGoods[i].GroupID = "NULL"; }
                    if (colGoods[i].SpecID1 == null) { colGoods[i].SpecID1 = "NULL"; }
                    if (colGoods[i].SpecID2 == null) { colGoods[i].SpecID2 = "NULL"; }
                    if (colGoods[i].SpecID3 == null) { colGoods[i].SpecID3 = "NULL"; }
                    if (colGoods[i].BrandID == null) { colGoods[i].BrandID = "NULL"; }
                    if (colGoods[i].UDF1 == null) { colGoods[i].UDF1 = ""; }
                    if (colGoods[i].UDF2 == null) { colGoods[i].UDF2 = ""; }
                    if (colGoods[i].UDF3 == null) { colGoods[i].UDF3 = ""; }
                    if (colGoods[i].UDF4 == null) { colGoods[i].UDF4 = ""; }
                    if (colGoods[i].UDF5 == null) { colGoods[i].UDF5 = ""; }

                    //6.插入到goods表
                    strField1 = "insert into goods(" +
                                  "owner_id,goods_name,goods_code,barcode,model,category_id,production_place_id,grade_id," +
                                  "purchase_price,retail_price,wholesale_price,small_unit_id,big_unit_id,unit_conversion_rate,remark,is_multi_spec,spec,enabled_double_units,purchase_price_big_unit," +
                                  "retail_price_big_unit,wholesale_price_big_unit,group_id,has_spec_id_1,spec_type_id_1,spec_id_1,has_spec_id_2,spec_type_id_2,spec_id_2,has_spec_id_3" +
                                  ",spec_type_id_3,spec_id_3,brand_id,udf1,udf2,udf3,udf4,udf5" +
                                  ")VALUES(" + gVar.gstrOwnerID + "," +
                                  gFun.SngQuote(colGoods[i].GoodsName) + "," +
                                  gFun.SngQuote(colGoods[i].GoodsCode) + "," +
                                  gFun.SngQuote(colGoods[i].Barcode) + "," +
                                  gFun.SngQuote(colGoods[i].Model) + "," +
                                  //分类，产地，等级，进货价，零售价，批发价，最小单位ID，最大单位ID，换算比例
                                  strCategoryID + "," + strProductionPlaceID + "," + strGradeID + "," +
                                  SqlNumber(colGoods[i].PurchasingPrice) + "," + SqlNumber(colGoods[i].RetailPrice) + "," +
                                  SqlNumber(colGoods[i].WholesalePrice) + "," + strSmallUnitID + "," +
                                  strBigUnitID + "," + SqlNumber(colGoods[i].ConversionRate) + "," +
                                  gFun.SngQuote(colGoods[i].Remark) + "," + int.Parse(colGoods[i].IsMultiSpec).ToString(CultureInfo.InvariantCulture) + "," +
                                  gFun.SngQuote(colGoods[i].Spec) + "," + int.Parse(colGoods[i].EnabledDoubleUnits).ToString(CultureInfo.InvariantCulture) + "," +
                                  SqlNumber(colGoods[i].PurchasingPriceOfBigUnit) + "," +
                                  SqlNumber(colGoods[i].RetailPriceOfBigUnit) + "," + SqlNumber(colGoods[i].WholesalePriceOfBigUnit) + "," +
                                  SqlNumber(colGoods[i].GroupID) + "," + HasSpecID1 + "," + SqlNumber(colGoods[i].SpecTypeID1.ToString()) + "," + SqlNumber(colGoods[i].SpecID1) + "," +
                                  HasSpecID2 + "," + SqlNumber(colGoods[i].SpecTypeID2.ToString()) + "," + SqlNumber(colGoods[i].SpecID2) + "," +
                                  HasSpecID3 + "," + SqlNumber(colGoods[i].SpecTypeID3.ToString()) + "," + SqlNumber(colGoods[i].SpecID3) + "," +
                                  SqlNumber(colGoods[i].BrandID) + "," +
                                  gFun.SngQuote(colGoods[i].UDF1) + "," + gFun.SngQuote(colGoods[i].UDF2) + "," + gFun.SngQuote(colGoods[i].UDF3) + "," + gFun.SngQuote(colGoods[i].UDF4) + "," + gFun.SngQuote(colGoods[i].UDF5) + ")";

                    // The statement above lists its columns and its values in the same order, so a
                    // column added to one list must go into the other at the same place. Texts go
                    // through gFun.SngQuote, numbers and ids through SqlNumber or int.Parse, and
                    // the category, place, grade and unit ids are placed as they are. A failed
                    // insert returns false, and finally then rolls the whole import back.
                    if (MysqlClass.ExecuteSQL(strField1) <= 0)
                    {
                        blnIsSuccess = false;
                        return false;
                    }
                    else
                    {
                        // Initial data is written straight after its goods row, because
                        // InsertInitialData finds the goods id through the code just inserted; a
                        // failure there also fails the import.
                        if (!InsertInitialData(colGoods[i]))
                        {
                            blnIsSuccess = false;
                            return false;
                        }

                        intSuccessNum++;
                    }

                    // Maps the rows onto 70 to 100. With 5 rows, the first gives 1/5*30+70=76 and
                    // the last 30+70=100, and the cast drops any fraction.
                    intProgress = (int)(System.Convert.ToSingle(i + 1) / System.Convert.ToSingle(colGoods.Count) * 30) + 65 + 5;
                    ShowProgressBar(intProgress);
                }
            }
            catch (Exception Ex)
            {
                blnIsSuccess = false;
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                // Commits only on full success. The summary replaces the question mark in text
                // 30311 with the count of inserted rows, which leaves out rows skipped for
                // existing codes.
                if (blnIsSuccess)
                {
                    trans.Commit();
                    ShowProgressBar(100);
                    if (blnNeedToUpdateCategoryList)
                    {
                        // Raised only when at least one category was created during this run.
                        gVar.NeedRefreshCategory_Goods = true;
                    }
                    gVar.NeedRefreshGoods_Goods = true;
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30311").Replace("?", intSuccessNum.ToString()) + "\n" + gFun.ReadTextFromLanguage("30312"));
                }
                else
                {
                    // Any failure, cancel or barcode clash rolls back the transaction begun above.
                    trans.Rollback();
                }
                // The shared connection is closed whatever the outcome.
                MysqlClass.CloseCnn();
            }

            return blnIsSuccess;
        }

        /// <summary>
        /// 便于启动新的线程中去调用，不能使用MessageBox.Show()  
        /// </summary>
        /// <param name="intProgress"></param>
        public void ShowProgressBar(int intProgress)
        {
            // Runs the bound SetValue through the window's Dispatcher at Background priority,
            // passing the bar's Value property and the value as a double, so it can be called from
            // another thread. mDelegateProgressBar must already be bound when this runs.
            this.Dispatcher.Invoke(mDelegateProgressBar,
             System.Windows.Threading.DispatcherPriority.Background,
             new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, System.Convert.ToDouble(intProgress) });
        }

        /// <summary>
        /// 插入商品的起始数量
        /// </summary>
        private bool InsertInitialData(seltalor.MyClass.GoodsExcel oGoods)
        {
            int i;
            string strGoodsID;
            decimal decInitialCost;
            decimal decTotalQTY = 0;
            decimal decTotalAmount = 0;
            decimal decAmount;
            bool blnResult = true;
            try
            {
                // Writes one goods_initial row per warehouse entry, then sets the goods row's
                // initial quantity, unit cost, amount and stock. For entries of qty 10 at cost 2
                // and qty 5 at cost 4, the amounts are 20 and 20, the totals 15 and 40, and the
                // unit cost 40/15, about 2.6667. A goods row with no entries returns true and
                // writes nothing.
                if (oGoods.InitialData != null && oGoods.InitialData.Count > 0)
                {
                    // The id is read back by goods code and owner, so it finds the row InsertToDB
                    // has just inserted; if nothing is found, message 30081 is shown and the
                    // method returns false.
                    strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where goods_code= " + gFun.SngQuote(oGoods.GoodsCode) + " and owner_id=" + gVar.gstrOwnerID);
                    if (strGoodsID == null || strGoodsID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30081"));
                        return false;
                    }
                    for (i = 0; i < oGoods.InitialData.Count; i++)
                    {
                        //a,插入warehouse_id
                        decAmount = decimal.Parse(oGoods.InitialData[i].InitialQTY) * decimal.Parse(oGoods.InitialData[i].InitialCost);
                        // Quantity and cost are parsed with decimal.Parse under the current
                        // culture, while the values written out use invariant culture. Text that
                        // does not parse throws, and the method shows the error and returns false.
                        if (MysqlClass.ExecuteSQL("insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_unit_cost,initial_amount) values(" +
                            gVar.gstrOwnerID + "," + strGoodsID + "," +
                            SqlNumber(Convert.ToString(oGoods.InitialData[i].WarehouseID)) + "," +
                            decimal.Parse(oGoods.InitialData[i].InitialQTY).ToString(CultureInfo.InvariantCulture) + "," + decimal.Parse(oGoods.InitialData[i].InitialCost).ToString(CultureInfo.InvariantCulture) + "," +
                            (decAmount).ToString(CultureInfo.InvariantCulture) +
                            ")") <= 0)
                        {
                            // A failed warehouse row returns false at once, so InsertToDB rolls
                            // back the whole import.
                            return false;
                        }

                        //统计总的库存和期初成本
                        decTotalQTY += decimal.Parse(oGoods.InitialData[i].InitialQTY);
                        decTotalAmount += decAmount;
                    }
                    //8.b,计算总的均价
                    if (decTotalQTY != 0)
                        decInitialCost = decTotalAmount / decTotalQTY;
                    else
                        decInitialCost = 0;

                    //8.c,同时更新商品的库存
                    if (MysqlClass.ExecuteSQL("update goods set initial_qty=" + decTotalQTY.ToString(CultureInfo.InvariantCulture) + ",initial_unit_cost=" + decInitialCost.ToString(CultureInfo.InvariantCulture) + ",initial_amount=" + decTotalAmount.ToString(CultureInfo.InvariantCulture) + ",qty_in_stock=" + decTotalQTY.ToString(CultureInfo.InvariantCulture) + " where goods_id=" + strGoodsID) <= 0)
                    {
                        // Stock on hand is set to the same total as the initial quantity.
                        return false;
                    }
                }

            }
            catch (Exception Ex)
            {
                blnResult = false;
                MessageBox.Show(Ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// 窗体关闭事件
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Outside an import, the window closes without asking. During one, Yes lets it close
            // and raises the global cancel flag that IsValid and InsertToDB check at the top of
            // each row; No keeps the window open and the import going.
            if (mblnIsImportingData)
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    gVar.gblnNeedToCancelImportGoods = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

    }
}
