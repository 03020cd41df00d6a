/*
 * Produces an Excel template listing goods and reads a filled-in copy back as a batch of inventory
 * adjustments. Download copies a template, fills it through Excel interop with valid goods that
 * track inventory, optionally limited to the chosen category, and leaves the workbook open in
 * Excel. Import reads goods codes and actual quantities from the chosen file and loads matching
 * goods from the database. It copies each quantity into its goods row and passes the rows to
 * AddInBatch on the InventoryAdjustment control given to ReceiveData. Closing the window
 * mid-import asks the user and may set a global cancel flag, which the import reads and then
 * clears in its finally block.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Inventory
{
    public partial class InventoryAdjustmentImportWindow : System.Windows.Window
    {
        /// <summary>
        /// Matches DependencyObject.SetValue, so progressBar.SetValue can be bound to it and called
        /// through Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Assigned only in btnImport_Click, just before the first ShowProgressBar call there;
        /// ShowProgressBar invokes whatever this holds.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// True while btnImport_Click runs; Window_Closing reads it to decide whether to ask before
        /// closing. Being static, it is shared by every instance of the window.
        /// </summary>
        private static bool mblnIsImportingData = false;
        /// <summary>
        /// -1 means no category has been picked; the download query adds a category filter only
        /// when the ID is non-null and the level is above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        private string mstrWarehouseName;
        private string mstrCutOff;
        /// <summary>
        /// The control passed in through ReceiveData; import casts it to InventoryAdjustment and
        /// hands it the loaded rows.
        /// </summary>
        private UserControl moFromUC;
        
        public InventoryAdjustmentImportWindow()
        {
            // Any failure during setup is shown in a message box instead of being thrown, so the
            // window is still constructed.
            try
            {
                InitializeComponent();
                InitCtrls();
                // The progress bar stays hidden until an import starts.
                SetVisibleProgrossBar(false);
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the bar's layout space reserved, so the window does not
        /// reflow when it appears.
        /// </summary>
        private void SetVisibleProgrossBar(bool blnVisible)
        {
            if (blnVisible)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void InitCtrls()
        {
            try
            {
                txtVersionNo.Text = gConst.VERSION_NO_PRINT_TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT;
                mblnIsImportingData = false;

                // Clears the global cancel flag so a value left over from an earlier window cannot
                // cancel this window's first import.
                gVar.gblnNeedToCancelImportInventoryAdjustment = false;
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the template to a path the user picks, translates the sheet, and hides optional
        /// columns. It then writes one row per goods item from row 5 down, saves, and shows Excel
        /// to the user. Excel stays running only when every step succeeds.
        /// </summary>
        private void btnDownload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool blnWorkbookOpen = false;
            Microsoft.Office.Interop.Excel.Application oExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbook oWorkbook;
            Microsoft.Office.Interop.Excel.Sheets oSheets;
            Microsoft.Office.Interop.Excel.Worksheet oWorksheet;
            string strSaveFilePath = null;
            string strSaveFileName = null;
            string strSQL;
            string strCategoryPath;
            string strLetter;
            int intI;
            const int lngCol = 8;
            int lngCurRow;

            System.Data.DataSet oDS = null;

            try
            {
                // The finally block re-enables the button and clears the wait cursor on every
                // exit, including the early returns below.
                this.btnDownload.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                if (!ExcelHelper.HasInstalledMsOffice())
                {
                    return;
                }

                string strTplFileName = ExcelHelper.GetImportTemplateName(gConst.TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT);
                if (strTplFileName == null)
                {
                    return;
                }

                // The template path is the application base directory plus Resources\Template, the
                // print-template folder name and the template file name.
                string strTplFilePath = AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName(false, gConst.MSG_ID_INVENTORY_ADJUSTMENT_IMPORT) + "\\" + strTplFileName;

                strSaveFileName = ExcelHelper.GetSaveNameForImportTemplate(gConst.TEMPLATE_IMPORT_INVENTORY_ADJUSTMENT);
                // The current time string is appended to the suggested file name before the .xlsx
                // extension.
                strSaveFileName = strSaveFileName + gFun.GetCurTimeStr(true, false) + ".xlsx";

                var objSaveFileDialog = new Microsoft.Win32.SaveFileDialog();
                objSaveFileDialog.Title = gFun.ReadTextFromLanguage("10543");
                objSaveFileDialog.FileName = strSaveFileName;
                objSaveFileDialog.DefaultExt = ".xlsx";
                objSaveFileDialog.Filter = "Excel|*.xlsx";
                // ShowDialog returns a nullable bool; only an explicit true continues, and false
                // or null ends the method.
                bool? blnResult = objSaveFileDialog.ShowDialog();
                if (blnResult == true)
                {
                    strSaveFilePath = objSaveFileDialog.FileName;
                }
                else
                {
                    return;
                }
                // The template is copied over the chosen file with overwrite on, and only the copy
                // is opened and edited.
                File.Copy(strTplFilePath, strSaveFilePath, true);
                oExcelApp = new Microsoft.Office.Interop.Excel.Application();
                // Turns off Excel's prompts so the save below runs without dialogs.
                oExcelApp.Application.DisplayAlerts = false;
                object oMissing = System.Reflection.Missing.Value;
                oWorkbook = oExcelApp.Workbooks.Open(strSaveFilePath);
                oSheets = oWorkbook.Worksheets;
                // Worksheet indexes in Excel interop are 1-based, so index 1 is the first sheet.
                oWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)oSheets.get_Item(1);
                ExcelTranslateClass.TranslateImportInventoryAdjustment(oWorksheet, mstrWarehouseName, mstrCutOff);
                // Columns 3, 5 and 6 hold barcode, model and spec; they match array indexes 2, 4
                // and 5 below and are hidden when the matching setting is off.
                strLetter = ExcelHelper.NumberToExcelColLetter(3);
                oWorksheet.get_Range(strLetter + ":" + strLetter, oMissing).EntireColumn.Hidden = (!gVar.SysPara.EnabledBarcode);
                strLetter = ExcelHelper.NumberToExcelColLetter(5);
                oWorksheet.get_Range(strLetter + ":" + strLetter, oMissing).EntireColumn.Hidden = (!gVar.SysPara.EnabledModel);
                strLetter = ExcelHelper.NumberToExcelColLetter(6);
                oWorksheet.get_Range(strLetter + ":" + strLetter, oMissing).EntireColumn.Hidden = (!gVar.SysPara.EnabledSpec);

                strSQL = "select goods.goods_id,goods_code,goods_category.category_name,goods_name,barcode,model,spec,unit_s.unit_name as unit_name_su";
                strSQL += " from goods  left join goods_category on goods.category_id=goods_category.category_id  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";
                strSQL += " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.is_valid=1 and goods.track_inventory=1 ";
                // A category filter is added only when a category is chosen with level above 0 and
                // GetAllCategoryID returns a non-empty string; otherwise every matching goods item
                // is listed.
                if (mstrCurCategoryID != null)
                {
                    if (mintCurCategoryLevel > 0)
                    {
                        strCategoryPath = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                        if (strCategoryPath.Length > 0)
                        {
                            // The returned string is placed straight after "in", so it has to be a
                            // parenthesised SQL list.
                            strSQL += " and goods.category_id in " + strCategoryPath;
                        }
                    }
                }
                strSQL += " order by goods.goods_code asc ";
                oDS = MysqlClass.GetDataSet(strSQL, null);

                // The grid is filled in memory and written in one Value2 assignment, which needs
                // one interop call instead of one per cell.
                var arrOutput = new object[oDS.Tables[0].Rows.Count, lngCol];
                // Data starts at row 5 of the sheet.
                lngCurRow = 5;
                int i = 0;
                for (intI = 0; intI < oDS.Tables[0].Rows.Count; intI++)
                {
                    // Column 1 holds a 1-based sequence number; i advances in step with intI.
                    arrOutput[i, 0] = i + 1;
                    arrOutput[i, 1] = oDS.Tables[0].Rows[intI]["goods_code"].ToString();
                    arrOutput[i, 3] = oDS.Tables[0].Rows[intI]["goods_name"].ToString();
                    // When barcode, model or spec is disabled, the cell stays null and its column
                    // is also hidden above.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        arrOutput[i, 2] = oDS.Tables[0].Rows[intI]["barcode"].ToString();
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        arrOutput[i, 4] = oDS.Tables[0].Rows[intI]["model"].ToString();
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        arrOutput[i, 5] = oDS.Tables[0].Rows[intI]["spec"].ToString();
                    }
                    arrOutput[i, 6] = oDS.Tables[0].Rows[intI]["category_name"].ToString();
                    arrOutput[i, 7] = oDS.Tables[0].Rows[intI]["unit_name_su"].ToString();

                    i = i + 1;
                }
                // The target range spans exactly the array's size; for example, 3 goods fill rows
                // 5 to 7, columns 1 to 8.
                oWorksheet.get_Range(oWorksheet.Cells[lngCurRow, 1], oWorksheet.Cells[lngCurRow + oDS.Tables[0].Rows.Count - 1, lngCol]).Value2 = arrOutput;

                ExcelHelper.SelectFirstCell(oWorksheet, 1);
                oWorkbook.Save();
                // Excel is shown and the flag set so the finally block leaves this process
                // running; any earlier exception makes the finally block kill it.
                oExcelApp.Visible = true;

                blnWorkbookOpen = true;

                return;
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
                return;
            }
            finally
            {
                this.btnDownload.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if ((oExcelApp != null) && !blnWorkbookOpen)
                {
                    ExcelHelper.KillProcess(oExcelApp);
                }
            }
        }

        private void btnSelectFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A null result leaves the previous path in the text box.
                string strFileName = ExcelHelper.OpenExcelDialog();
                if (strFileName != null)
                {
                    txtFilePath.Text = strFileName;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// For each database row, finds the first Excel entry with the same goods code and copies
        /// its ActualQty into actual_qty. Rows with no match keep the '0' from the query. If a code
        /// appears twice in the sheet, the first entry wins. Each row scans the whole collection.
        /// </summary>
        private void UpdateDataSet(System.Data.DataSet oDS, System.Collections.ObjectModel.ObservableCollection<InventoryAdjustmentExcel> colGoods)
        {
            if (oDS == null || oDS.Tables.Count == 0 || colGoods == null)
            {
                return;
            }
            foreach (System.Data.DataRow row in oDS.Tables[0].Rows)
            {
                string goodsCode = row["goods_code"].ToString();

                // 查询 Excel 中对应的商品
                var goodsData = System.Linq.Enumerable.FirstOrDefault(colGoods, c => c.GoodsCode == goodsCode);

                if (goodsData != null)
                {
                    row["actual_qty"] = goodsData.ActualQty;
                }
            }
        }

        /// <summary>
        /// Builds a select whose columns and joins depend on system settings, limited to the goods
        /// codes read from Excel. It then fills in actual quantities through UpdateDataSet. On an
        /// exception it shows the message and returns whatever oDS holds at that point.
        /// </summary>
        private System.Data.DataSet LoadGoodsFromDB(System.Collections.ObjectModel.ObservableCollection<InventoryAdjustmentExcel> colGoods)
        {
            System.Data.DataSet oDS = null;
            try
            {
                string strSQL;
                string strSQL2;
                string condition;
                oDS = new System.Data.DataSet();
                oDS.Clear();

                strSQL = "select goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name,model,spec,goods.remark,goods.is_valid,enabled_double_units,enabled_batch_no,goods.track_inventory,CONCAT_WS('|', goods.goods_id, goods.goods_code) as goods_id_and_code";
                // actual_qty starts as the string '0' and is overwritten later by UpdateDataSet
                // for goods found in the sheet.
                strSQL = strSQL + ",unit_s.unit_id as unit_id_su,unit_s.unit_name as unit_name_su,'0' as actual_qty";
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL = strSQL + " ,brand.brand_name ";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL = strSQL + ",goods.big_unit_id as unit_id_lu,unit_b.unit_name as unit_name_lu,goods.unit_conversion_rate";
                    // is_visible_switch_unit is 1 only when double units are enabled in the system
                    // and the goods item itself enables them.
                    strSQL = strSQL + ",if(goods.enabled_double_units=1,1,0) as is_visible_switch_unit";
                }
                else
                {
                    strSQL = strSQL + ",0 as is_visible_switch_unit";
                }
                // Every row starts out using the small unit: its current unit is the small unit
                // and is_using_su is 1.
                strSQL = strSQL + ",unit_s.unit_id as unit_id_current,unit_s.unit_name as unit_name_current,1 as is_using_su";

                // A user-defined field is selected only when both the general setting and that
                // field's own setting are on.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL = strSQL + ",udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL = strSQL + ",udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL = strSQL + ",udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL = strSQL + ",udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL = strSQL + ",udf5 as goods_udf5";
                    }
                }

                strSQL2 = " from goods  left join goods_category on goods.category_id=goods_category.category_id  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";
                // The brand and big-unit joins use the same settings as their selected columns, so
                // those columns always have a joined table behind them.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL2 = strSQL2 + " left join brand on goods.brand_id=brand.brand_id ";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL2 = strSQL2 + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                strSQL = strSQL + strSQL2;

                condition = " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.is_valid=1 and goods.track_inventory=1 ";
                // Each Excel goods code goes through gFun.SngQuote and is comma-joined into the IN
                // list. Codes that are not valid or not tracked for this owner return no row.
                string joinedStr = string.Join(",", System.Linq.Enumerable.Select(colGoods, g => gFun.SngQuote(g.GoodsCode)));
                condition += " and goods.goods_code in (" + joinedStr + ")";

                strSQL = strSQL + condition;
                strSQL = strSQL + " order by goods.goods_code asc ";

                oDS = MysqlClass.GetDataSet(strSQL, null);
                UpdateDataSet(oDS, colGoods);
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            return oDS;
        }

        /// <summary>
        /// Reads the chosen file, loads the matching goods with quantities, and passes them to the
        /// source control's AddInBatch. Progress is shown at 0, 40 and 100.
        /// </summary>
        private void btnImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string strFileName = txtFilePath.Text;
                // Returning here still runs the finally block, which clears the cancel flag and
                // re-enables the button.
                if (strFileName.Length <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                // The delegate is created before the first ShowProgressBar call, which invokes it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                ShowProgressBar(0);
                SetVisibleProgrossBar(true);

                var colGoods = ExcelHelper.ImportInventoryAdjustmentFromExcel(strFileName);
                // A null result ends the import without a message, while an empty collection shows
                // one.
                if (colGoods == null)
                {
                    ShowProgressBar(0);
                    return;
                }

                if (colGoods.Count <= 0)
                {
                    ShowProgressBar(0);
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30078"));
                    return;
                }
                System.Data.DataSet oDS = LoadGoodsFromDB(colGoods);
                // When none of the sheet's codes match a goods row in the database, the import
                // stops with the bar at 0.
                if (oDS.Tables[0].Rows.Count == 0)
                {
                    ShowProgressBar(0);
                    return;
                }

                ShowProgressBar(40);
                var objInventoryAdjustment = moFromUC as InventoryAdjustment;
                if (objInventoryAdjustment.AddInBatch(oDS, gConst.MSG_ID_INVENTORY_ADJUSTMENT_IMPORT))
                {
                    ShowProgressBar(100);
                    // The success message ends with the number of database rows passed in.
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11843") + oDS.Tables[0].Rows.Count.ToString());
                }

                // Window_Closing sets this flag when the user confirms closing during an import;
                // the bar is reset and a message shown.
                if (gVar.gblnNeedToCancelImportInventoryAdjustment)
                {
                    ShowProgressBar(0);
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30079"));
                }
                return;
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
                return;
            }
            finally
            {
                gVar.gblnNeedToCancelImportInventoryAdjustment = false;
                mblnIsImportingData = false;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
                this.btnImport.IsEnabled = true;
            }
        }

        public void ShowProgressBar(Double dblProgress)
        {
            // Runs progressBar.SetValue(RangeBase.ValueProperty, value) synchronously on the
            // window's dispatcher at Background priority.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, System.Windows.Controls.Primitives.RangeBase.ValueProperty, dblProgress);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a running import triggers the prompt. Yes lets the window close and sets the
            // global cancel flag; No cancels the close.
            if (mblnIsImportingData)
            {
                if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    gVar.gblnNeedToCancelImportInventoryAdjustment = true;
                }
                else
                {
                    e.Cancel = true;

                }
            }
        }

        private void txtCategory_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking the category box raises the category button's Click event, so the
            // same selection handler runs.
            this.txtCategory.Dispatcher.Invoke(new Action(() => this.btnSelectCategory.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent))));
        }

        /// <summary>
        /// Stores the source control plus the warehouse name and cut-off passed to the sheet
        /// translation during download.
        /// </summary>
        public void ReceiveData(System.Windows.Controls.UserControl oFromUC, string strWarehoueName, string strCutOff)
        {
            moFromUC = oFromUC;
            mstrWarehouseName = strWarehoueName;
            mstrCutOff = strCutOff;
        }

        /// <summary>
        /// Opens the category picker modally, then reads the chosen ID, name and level from gVar
        /// after it closes. These values drive the download's category filter. The text box shows
        /// the full path only when a name came back.
        /// </summary>
        private void btnSelectCategory_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var objCategoryWin = new seltalor.GoodsFolder.CategoryWindow { Owner = System.Windows.Window.GetWindow(this) };
                objCategoryWin.ReceiveData(gConst.MSG_ID_INVENTORY_ADJUSTMENT);
                objCategoryWin.ShowDialog();

                // The values are copied from gVar whatever the dialog result was, so the latest
                // values in gVar replace the stored selection.
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;
                if (mstrCurCategoryName != null)
                {
                    txtCategory.Text = GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }
    }
}
