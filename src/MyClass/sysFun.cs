/*
 * Static helpers in the partial sysFun class serve WPF screens that work with goods, orders and
 * contacts. They build SQL search fragments and ID lists, clone a database row inside a MySQL
 * transaction, and read values out of DataTables and observable item collections. They also adjust
 * DataGrid columns, text boxes, check boxes and mouse-wheel scrolling. Database work goes through
 * the shared MysqlClass.Connection, so GetAllFiledNameExceptKey closes its reader before
 * CloneTableRow runs its INSERT on that same connection. Flags in gVar.SysPara choose the active
 * search columns, payment terms and custom fields, and GetCustomFiledNameAndVisible packs the
 * custom-field settings into one record for the grid and text-box methods. Most methods show
 * caught exceptions in a MessageBox and return an empty or null default, while the two grid-style
 * setters throw instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;//DataGrid
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    partial class sysFun
    {

        /// <summary>
        /// Asks the user for a target .xlsx path and returns it, or returns null when the dialog is
        /// cancelled or fails; no file is written here. When strTitle is null, the title comes from
        /// language resource "30317". strFileName is only the suggested name shown in the dialog.
        /// </summary>
        public static string SaveAsExcel(string strFileName, string strTitle = null)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                if (strTitle == null)
                {
                    strTitle = gFun.ReadTextFromLanguage("30317");//"Save As Excel"
                }
                saveFileDialog.Title = strTitle;
                saveFileDialog.FileName = strFileName;
                saveFileDialog.DefaultExt = ".xlsx";
                saveFileDialog.Filter = "Excel|*.xlsx";
                // ShowDialog returns a nullable bool, so comparing with true treats both false and
                // null as a cancel.
                if (saveFileDialog.ShowDialog() == true)
                {
                    return saveFileDialog.FileName;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Copies the parsed expiration date onto the first item whose SN equals intSN and then
        /// stops. When no item matches, nothing changes. oGS1 is only read once a match is found,
        /// so a null oGS1 fails only in that case, and the error is shown in a message box.
        /// </summary>
        public static void UpdateExpirationDate(System.Collections.ObjectModel.ObservableCollection<InitialClass> mlstInitial, int intSN,GS1Class oGS1)
        {
            try
            {
                for(int i = 0; i< mlstInitial.Count;i++)
                {
                    if (mlstInitial[i].SN ==intSN)
                    {
                        mlstInitial[i].ExpirationDate = oGS1.ExpirationDate;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a WHERE fragment that starts with " and (" and ends with ")", OR-ing a LIKE test
        /// of the keywords over the goods columns enabled in SysPara. The caller's query must
        /// already join brand when EnabledBrand is on, and goods_detail when details are searched,
        /// because the fragment names those tables directly.
        /// </summary>
        public static string GetWhereGoodsSearch(string strKeywords, bool blnNeedSearchGoodsDetails = false)
        {
            string strValue = "";
            try
            {

                // The name, code and remark tests are always present, so the group is never empty.
                // Example with only barcode enabled: " and (goods.goods_name like X or
                // goods.goods_code like X or goods.remark like X or goods.barcode like X)", where
                // X is gFun.SqlLike(keywords).
                strValue = " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.remark like "
                    + gFun.SqlLike(strKeywords);
                if (gVar.SysPara.EnabledBarcode)
                {
                    strValue = strValue + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strValue = strValue + " or goods.model like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strValue = strValue + " or goods.spec like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strValue = strValue + " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // Each UDF column needs both the global EnabledGoodsUDF flag and its own
                    // per-column flag.
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strValue = strValue + " or goods.udf1 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strValue = strValue + " or goods.udf2 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strValue = strValue + " or goods.udf3 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strValue = strValue + " or goods.udf4 like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strValue = strValue + " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                    }
                }

                // When the keywords parse as a GS1 composite code, the extracted GTIN is matched
                // against the barcode as an extra OR term. The raw keywords are still tested as
                // well, so a scanned GS1 string finds goods by its GTIN.
                if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                {
                    GS1Class oGS1 = ParseGS1(strKeywords);
                    if (oGS1 != null)
                    {
                        strValue = strValue + " or goods.barcode like " + gFun.SqlLike(oGS1.GTIN);
                    }
                }

                // Detail text is searched only when the feature is enabled and the caller asks for
                // it, since only such callers join goods_detail.
                if (gVar.SysPara.EnabledGoodsDetails && blnNeedSearchGoodsDetails)
                {
                    strValue = strValue + " or goods_detail.detail like " + gFun.SqlLike(strKeywords);
                }
                // Closes the parenthesis opened at the start, so the OR terms stay grouped under
                // the caller's preceding AND.
                strValue = strValue + ")";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        /// <summary>
        /// Returns the distinct goods_id values of the table as a comma list, optionally wrapped in
        /// parentheses for an SQL IN clause. For example, rows 5, 3, 5 give "5,3", or "(5,3)" with
        /// brackets.
        /// </summary>
        public static string GetAllGoodsIDsInDataTable(System.Data.DataTable dt, bool blnWithBrackets)
        {
            string strValue = "";
            try
            {
                // Field<int> requires the goods_id column to hold non-null int values. Any other
                // type or a null throws before Join runs, so the result stays "". Distinct keeps
                // the first-seen order.
                List<int> goodsIds = dt.AsEnumerable()
                                      .Select(row => row.Field<int>("goods_id"))
                                      .Distinct()
                                      .ToList();

                strValue = string.Join(",", goodsIds);

            
                // An empty table yields "" even when brackets are requested, so the caller gets no
                // "()" and must handle the empty case itself.
                if (blnWithBrackets && goodsIds.Count>0)
                {
                    strValue = "(" + strValue + ")";
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }


        /// <summary>
        /// Returns the detail text of the first row whose goods_id equals strGoodsID numerically,
        /// or "" when none matches. A non-numeric strGoodsID, or a row whose goods_id text does not
        /// parse, raises a FormatException that is shown, and whatever was found so far is
        /// returned.
        /// </summary>
        public static string GetCurrentGoodsDetail(DataTable dtbl, string strGoodsID)
        {
            int i;
            string strValue = "";
            try
            {
                int intGoodsID;
                intGoodsID = int.Parse(strGoodsID);
                for (i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(dtbl.Rows[i]["goods_id"].ToString()))
                    {
                        strValue = dtbl.Rows[i]["detail"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        /// <summary>
        /// Joins every row's goods_id as text with commas, without removing duplicates or adding
        /// brackets. For example, rows 5, 3, 5 give "5,3,5", unlike GetAllGoodsIDsInDataTable.
        /// </summary>
        public static string GetAllGoodsIDFromDataTable(System.Data.DataTable dtbl)
        {
            int i = 0;
            string strValue = "";
            try
            {

                for (i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (strValue.Length > 0)
                    {
                        strValue = strValue + ",";
                    }
                    strValue = strValue + dtbl.Rows[i]["goods_id"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        /// <summary>
        /// Returns false only when gVar.gblnIsFromMSStore is true; every other case allows it.
        /// </summary>
        public static bool AllowOnlineGrade()
        {
       
            if(gVar.gblnIsFromMSStore==true)               
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the columns of strTableName in the current database, excluding strFiledNameOfKey,
        /// in their table order, each backtick-quoted and comma-joined. For example, columns id,
        /// name, qty with key id give "`name`,`qty`". An unknown table yields "".
        /// </summary>
        public static string GetAllFiledNameExceptKey(string strTableName,string strFiledNameOfKey)
        {
            string strValue = "";
            MySqlDataReader mySqlDataReader = null;
            List<string> list = new List<string>();
            try
            {
                MySqlCommand cmd = new MySqlCommand("SELECT COLUMN_NAME FROM information_schema.COLUMNS " +
                    " WHERE table_schema = DATABASE() AND table_name = @table_name AND COLUMN_NAME <> @key_name ORDER BY ORDINAL_POSITION", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@table_name", strTableName);
                cmd.Parameters.AddWithValue("@key_name", strFiledNameOfKey);
                // The reader occupies MysqlClass.Connection until it is closed. Only one open
                // reader is allowed per MySQL connection, so the finally block must close it
                // before anything else uses that connection.
                mySqlDataReader = cmd.ExecuteReader();
                while (mySqlDataReader.Read())
                {
                    list.Add(QuoteIdentifier(mySqlDataReader.GetString(0)));
                }

                strValue = string.Join(",", list);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mySqlDataReader != null && !mySqlDataReader.IsClosed)
                {
                    mySqlDataReader.Close();
                }
            }
            return strValue;
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so a`b becomes `a``b`.
        /// This lets column and table names be put into SQL text as identifiers.
        /// </summary>
        private static string QuoteIdentifier(string strName)
        {
            return "`" + strName.Replace("`", "``") + "`";
        }

        //复制一条表内的记录，返回值为新记录的主键值
        public static string CloneTableRow(string strTableName,string strFileNameOfKey, string strID, string strFiledNameOfNeedToBeAddedCopyedText = null)
        {
            // Copies the row whose key equals strID into a new row in one transaction and returns
            // the new key as text, or null when any step fails. The key column is left out of the
            // copy, and the new key is read with LAST_INSERT_ID, so the key is expected to be an
            // AUTO_INCREMENT column.
            string strReturn = null;
            MySqlTransaction trans = null;
            bool blnCommit = false;
            try
            {
                string strSelect = GetAllFiledNameExceptKey(strTableName, strFileNameOfKey);

                // With no copyable columns there is nothing to insert, so the method returns
                // before a transaction is opened.
                if(strSelect ==null || strSelect.Length<=0)
                {
                    return null;
                }


                // 开始事务  
                trans = MysqlClass.Connection.BeginTransaction();


                StringBuilder sbSql = new StringBuilder();
                // Produces INSERT INTO `t`(cols) SELECT cols FROM `t` WHERE `key`='id'. Listing
                // the same column string on both sides keeps the values aligned column by column,
                // and leaving the key out lets the database assign a new one.
                sbSql.Append("INSERT INTO "+ QuoteIdentifier(strTableName) + "(").Append(strSelect).Append(") SELECT ").Append(strSelect)
                    .Append(" FROM " + QuoteIdentifier(strTableName) + " WHERE "+ QuoteIdentifier(strFileNameOfKey)+"=" + gFun.SngQuote(strID));



                // Zero affected rows means no row had that key. The early return still passes
                // through finally, which rolls back because blnCommit is false.
                if (MysqlClass.ExecuteSQL(sbSql.ToString(), trans,false) <= 0)
                {
                    return null;
                }
                

                // The new key is read whether or not a field is to be tagged, as it is the
                // method's result. LAST_INSERT_ID is per connection, so this must run on the same
                // connection as the insert, before any other insert on it.
                strReturn = MysqlClass.GetOneFieldValue("SELECT LAST_INSERT_ID() AS new_id", false);
                if (strReturn == null || strReturn.Length <=0)
                {
                    return null;
                }

                // When a field name is given, "_copy" is appended to that field of the new row
                // only, so a name "Widget" becomes "Widget_copy". If this update affects no row,
                // the whole clone is rolled back.
                if (strFiledNameOfNeedToBeAddedCopyedText!=null)
                {
                    if (MysqlClass.ExecuteSQL("UPDATE "+ QuoteIdentifier(strTableName)+" SET " + QuoteIdentifier(strFiledNameOfNeedToBeAddedCopyedText) + " = CONCAT(" + QuoteIdentifier(strFiledNameOfNeedToBeAddedCopyedText)+ ", '_copy') WHERE " + QuoteIdentifier(strFileNameOfKey) + " = " + gFun.SngQuote(strReturn), trans, false) <= 0)
                    {
                        return null;
                    }


                }


                blnCommit = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Commit happens only after every step set blnCommit. Otherwise, including after
                // an exception, the insert is rolled back and strReturn is cleared, so the caller
                // never receives the key of a row that was undone.
                if (trans != null)
                {
                    if (blnCommit == true)
                    {
                        trans.Commit();
                    }
                    else
                    {
                        trans.Rollback();
                        strReturn = null;
                    }
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Scans only the first table of the DataSet and returns the strFiledNameOfDst value of the
        /// first row whose ID column, as text, equals strID exactly (case-sensitive). Returns ""
        /// when nothing matches. A missing table or column raises an error that is shown, and "" is
        /// returned.
        /// </summary>
        public static string GetDstValueFromDataSet(DataSet ds, string strID,string strFiledNameOfID,string strFiledNameOfDst)
        {

            string strValue = "";
            try
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    if (ds.Tables[0].Rows[i][strFiledNameOfID].ToString().Equals(strID))
                    {
                        strValue = ds.Tables[0].Rows[i][strFiledNameOfDst].ToString();
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strValue;

        }


        /// <summary>
        /// Replaces the ElementStyle of a text column with a new TextBlock style. Any earlier
        /// element style is discarded, so calling with both flags false resets the column to plain
        /// text. Bad arguments throw instead of showing a message, so callers must pass a valid
        /// index.
        /// </summary>
        public static void SetGridTextColumnStyle(DataGrid grid, int columnIndex, bool blnNeedSetBold, bool blnNeedSetForeground = false, Brush foreground = null)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            if (columnIndex < 0 || columnIndex >= grid.Columns.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }

            var column = grid.Columns[columnIndex] as DataGridTextColumn;
            if (column != null)
            {
                Style style = new Style(typeof(TextBlock));
                if (blnNeedSetBold)
                {
                    style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                }
                // The foreground setter is added only when the flag is set and a brush is
                // supplied.
                if (blnNeedSetForeground && foreground != null)
                {
                    style.Setters.Add(new Setter(TextBlock.ForegroundProperty, foreground));
                }
                column.ElementStyle = style;
            }
            else
            {
                throw new InvalidOperationException(string.Format(
                    "Column {0} is not a DataGridTextColumn and therefore its ElementStyle cannot be set.",
                    columnIndex));
            }
        }

        /// <summary>
        /// Replaces the CellStyle of a template column with a DataGridCell style, discarding any
        /// earlier cell style. Here the foreground setter is added whenever blnNeedSetForeground is
        /// true, using the brush exactly as passed.
        /// </summary>
        public static void SetGridTemplateColumnStyle(DataGrid grid, int columnIndex, bool blnNeedSetBold, bool blnNeedSetForeground = false, Brush foreground=null)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            if (columnIndex < 0 || columnIndex >= grid.Columns.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex");
            }

            var column = grid.Columns[columnIndex] as DataGridTemplateColumn;
            if (column != null)
            {
                Style style = new Style(typeof(DataGridCell));
                if (blnNeedSetBold)
                {
                    style.Setters.Add(new Setter(DataGridCell.FontWeightProperty, FontWeights.Bold));
                }
                if (blnNeedSetForeground)
                {
                    style.Setters.Add(new Setter(DataGridCell.ForegroundProperty, foreground));
                }
                column.CellStyle = style;
            }
            else
            {
                throw new InvalidOperationException(string.Format(
                    "Column {0} is not a DataGridTemplateColumn and therefore its CellStyle cannot be set.",
                    columnIndex));
            }
        }

        /// <summary>
        /// Reloads the payment-terms combo box for the current owner, sorted by note, and keeps the
        /// user's selection across the reload. It remembers SelectedValue as text, repopulates
        /// through cboLoadFromDB, then assigns the value back. When payment terms are disabled, the
        /// combo box is left untouched.
        /// </summary>
        public static void LoadPaymentTerms(ComboBox cbo)
        {
            string strSelectedValue = null;
            try
            {
                if(gVar.SysPara.EnabledPaymentTerms)
                {
                    if (cbo.SelectedValue != null)
                    {
                        strSelectedValue = cbo.SelectedValue.ToString();
                    }

                    string strSQL = "select row_id ,note from payment_terms where owner_id=" + gVar.gstrOwnerID + " order by note asc";

                    cboLoadFromDB(cbo, strSQL, true,false);

                    if (strSelectedValue != null)
                    {
                        cbo.SelectedValue = strSelectedValue;
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //设置所有checkbox是否选中
        public static void SetAllCheckBoxes(DependencyObject parent, bool blnIsChecked)
        {
            // Walks the visual tree below parent depth-first and sets every CheckBox found. The
            // content of a CheckBox is not searched further. Only elements already realized in the
            // visual tree are reached, so this must run after the controls are loaded.
            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is CheckBox)
                {
                    ((CheckBox)child).IsChecked = blnIsChecked;
                }
                else
                {
                    // 否则，递归调用以检查该子元素是否也包含子元素
                    SetAllCheckBoxes(child, blnIsChecked);
                }
            }
        }

        //设置指定名称的checkbox是否选中
        public static void SetCheckBoxesWithName(DependencyObject parent,bool blnIsChecked,string strName)
        {

            // Sets the check boxes whose Name contains strName as a case-sensitive substring and
            // whose Tag is null. Boxes with a Tag are skipped and searched into instead. An empty
            // strName matches every name, while a null strName throws from string.Contains.
            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                CheckBox checkBox = child as CheckBox;

                if (checkBox != null && checkBox.Name.Contains(strName) && checkBox.Tag == null) //增加tag=null的判断，为了兼容老的权限设置的只读
                {
                    checkBox.IsChecked = blnIsChecked;
                }
                else
                {
                    // 否则，递归调用以检查该子元素是否也包含子元素
                    SetCheckBoxesWithName(child, blnIsChecked,strName);
                }
            }
        }

        //设置为只读的checkbox
        public static void SetCheckBoxesReadOnly(DependencyObject parent)
        {
            // Unchecks every untagged CheckBox whose name contains Add, Edit, Delete or Import,
            // leaving view-type boxes as they are. It only clears IsChecked and does not disable
            // the boxes.
            if (parent == null) return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                CheckBox checkBox = child as CheckBox;

                if (checkBox != null && (checkBox.Name.Contains("Add") || checkBox.Name.Contains("Edit") || checkBox.Name.Contains("Delete") || checkBox.Name.Contains("Import")) && checkBox.Tag == null) //增加tag=null的判断，为了兼容老的权限设置的只读
                {
                    checkBox.IsChecked = false;
                }
                else
                {
                    // 否则，递归调用以检查该子元素是否也包含子元素
                    SetCheckBoxesReadOnly(child);
                }
            }
        }

        /// <summary>
        /// Maps a custom-field caption to the text box of the matching slot for the given document
        /// type. The first enabled slot whose configured name equals strSrcName exactly wins. For
        /// example, for an SO with slot 2 named "Color" and enabled, "Color" returns txt2. A null
        /// strSrcName throws, because there is no try block here.
        /// </summary>
        public static System.Windows.Controls.TextBox FoundMatchTextBoxCustomFiled(string strSrcName, int intDstMsgID, System.Windows.Controls.TextBox txt1,
            System.Windows.Controls.TextBox txt2, System.Windows.Controls.TextBox txt3, System.Windows.Controls.TextBox txt4, System.Windows.Controls.TextBox txt5)
        {
            string strCustomFiledName1; string strCustomFiledName2; string strCustomFiledName3; string strCustomFiledName4; string strCustomFiledName5;
            bool blnIsVisiable1 = false; bool blnIsVisiable2 = false; bool blnIsVisiable3 = false; bool blnIsVisiable4 = false; bool blnIsVisiable5 = false;

            switch (intDstMsgID)
            {
                case gConst.MSG_ID_SO: strCustomFiledName1 = gVar.SysPara.SoCustomFiledName1; strCustomFiledName2 = gVar.SysPara.SoCustomFiledName2; strCustomFiledName3 = gVar.SysPara.SoCustomFiledName3; strCustomFiledName4 = gVar.SysPara.SoCustomFiledName4; strCustomFiledName5 = gVar.SysPara.SoCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledSoCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledSoCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledSoCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledSoCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledSoCustomFiled5; break;
                case gConst.MSG_ID_SB: case gConst.MSG_ID_CREATE_INVOICE_FROM_SO: case gConst.MSG_ID_CREATE_INVOICE_FROM_MULTIPLE_SO: strCustomFiledName1 = gVar.SysPara.SbCustomFiledName1; strCustomFiledName2 = gVar.SysPara.SbCustomFiledName2; strCustomFiledName3 = gVar.SysPara.SbCustomFiledName3; strCustomFiledName4 = gVar.SysPara.SbCustomFiledName4; strCustomFiledName5 = gVar.SysPara.SbCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledSbCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledSbCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledSbCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledSbCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledSbCustomFiled5; break;
                case gConst.MSG_ID_PO: strCustomFiledName1 = gVar.SysPara.PoCustomFiledName1; strCustomFiledName2 = gVar.SysPara.PoCustomFiledName2; strCustomFiledName3 = gVar.SysPara.PoCustomFiledName3; strCustomFiledName4 = gVar.SysPara.PoCustomFiledName4; strCustomFiledName5 = gVar.SysPara.PoCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledPoCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledPoCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledPoCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledPoCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledPoCustomFiled5; break;
                case gConst.MSG_ID_PURCHASE_RECEIPT: strCustomFiledName1 = gVar.SysPara.RiCustomFiledName1; strCustomFiledName2 = gVar.SysPara.RiCustomFiledName2; strCustomFiledName3 = gVar.SysPara.RiCustomFiledName3; strCustomFiledName4 = gVar.SysPara.RiCustomFiledName4; strCustomFiledName5 = gVar.SysPara.RiCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledRiCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledRiCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledRiCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledRiCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledRiCustomFiled5; break;
                // Only SO, SB (with both invoice-from-SO IDs), PO and purchase receipt are handled
                // here; any other ID, including a quotation, yields null.
                default: return null;
            }

            if (blnIsVisiable1 && strSrcName.Equals(strCustomFiledName1))
            {
                return txt1;
            }
            else if (blnIsVisiable2 && strSrcName.Equals(strCustomFiledName2))
            {
                return txt2;
            }
            else if (blnIsVisiable3 && strSrcName.Equals(strCustomFiledName3))
            {
                return txt3;
            }
            else if (blnIsVisiable4 && strSrcName.Equals(strCustomFiledName4))
            {
                return txt4;
            }
            else if (blnIsVisiable5 && strSrcName.Equals(strCustomFiledName5))
            {
                return txt5;
            }

            return null;
        }

        /// <summary>
        /// Reads the five custom-field captions and enabled flags for a document type into one
        /// record. Returns null for IDs outside quotation, SO, SB and its invoice variants, PO and
        /// purchase receipt, and the callers then leave the UI unchanged.
        /// </summary>
        private static CustomFiledNameAndVisible GetCustomFiledNameAndVisible(int intMsgID)
        {
            string strCustomFiledName1 = "", strCustomFiledName2 = "", strCustomFiledName3 = "", strCustomFiledName4 = "", strCustomFiledName5 = "";
            bool blnIsVisiable1 = false, blnIsVisiable2 = false, blnIsVisiable3 = false, blnIsVisiable4 = false, blnIsVisiable5 = false;

            switch (intMsgID)
            {
                case gConst.MSG_ID_QTN: strCustomFiledName1 = gVar.SysPara.QtnCustomFiledName1; strCustomFiledName2 = gVar.SysPara.QtnCustomFiledName2; strCustomFiledName3 = gVar.SysPara.QtnCustomFiledName3; strCustomFiledName4 = gVar.SysPara.QtnCustomFiledName4; strCustomFiledName5 = gVar.SysPara.QtnCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledQtnCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledQtnCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledQtnCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledQtnCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledQtnCustomFiled5; break;
                case gConst.MSG_ID_SO: strCustomFiledName1 = gVar.SysPara.SoCustomFiledName1; strCustomFiledName2 = gVar.SysPara.SoCustomFiledName2; strCustomFiledName3 = gVar.SysPara.SoCustomFiledName3; strCustomFiledName4 = gVar.SysPara.SoCustomFiledName4; strCustomFiledName5 = gVar.SysPara.SoCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledSoCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledSoCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledSoCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledSoCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledSoCustomFiled5; break;
                case gConst.MSG_ID_SB: case gConst.MSG_ID_CREATE_INVOICE_FROM_SO: case gConst.MSG_ID_CREATE_INVOICE_FROM_MULTIPLE_SO: strCustomFiledName1 = gVar.SysPara.SbCustomFiledName1; strCustomFiledName2 = gVar.SysPara.SbCustomFiledName2; strCustomFiledName3 = gVar.SysPara.SbCustomFiledName3; strCustomFiledName4 = gVar.SysPara.SbCustomFiledName4; strCustomFiledName5 = gVar.SysPara.SbCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledSbCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledSbCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledSbCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledSbCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledSbCustomFiled5; break;
                case gConst.MSG_ID_PO: strCustomFiledName1 = gVar.SysPara.PoCustomFiledName1; strCustomFiledName2 = gVar.SysPara.PoCustomFiledName2; strCustomFiledName3 = gVar.SysPara.PoCustomFiledName3; strCustomFiledName4 = gVar.SysPara.PoCustomFiledName4; strCustomFiledName5 = gVar.SysPara.PoCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledPoCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledPoCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledPoCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledPoCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledPoCustomFiled5; break;
                case gConst.MSG_ID_PURCHASE_RECEIPT: strCustomFiledName1 = gVar.SysPara.RiCustomFiledName1; strCustomFiledName2 = gVar.SysPara.RiCustomFiledName2; strCustomFiledName3 = gVar.SysPara.RiCustomFiledName3; strCustomFiledName4 = gVar.SysPara.RiCustomFiledName4; strCustomFiledName5 = gVar.SysPara.RiCustomFiledName5;
                    blnIsVisiable1 = gVar.SysPara.EnabledRiCustomFiled1; blnIsVisiable2 = gVar.SysPara.EnabledRiCustomFiled2; blnIsVisiable3 = gVar.SysPara.EnabledRiCustomFiled3; blnIsVisiable4 = gVar.SysPara.EnabledRiCustomFiled4; blnIsVisiable5 = gVar.SysPara.EnabledRiCustomFiled5; break;
                default: return null;
            }

            return new CustomFiledNameAndVisible() { name1 = strCustomFiledName1, name2 = strCustomFiledName2, name3 = strCustomFiledName3, name4 = strCustomFiledName4, name5 = strCustomFiledName5, is_visible1 = blnIsVisiable1, is_visible2 = blnIsVisiable2, is_visible3 = blnIsVisiable3, is_visible4 = blnIsVisiable4, is_visible5 = blnIsVisiable5 };
        }

        /// <summary>
        /// Treats five consecutive grid columns, starting at intIndexCustomField1, as the
        /// custom-field slots. It first collapses all five, then shows each enabled one with its
        /// configured caption as the header. For example, with start index 8 and only slot 3
        /// enabled, column 10 alone is shown. The grid must have at least start+5 columns, or an
        /// out-of-range exception escapes.
        /// </summary>
        public static void SetCustomFiledVisibleOnGrid(int intMsgID, System.Windows.Controls.DataGrid grd, int intIndexCustomField1)
        {

            CustomFiledNameAndVisible custom = GetCustomFiledNameAndVisible(intMsgID);

            if (custom == null)
            {
                return;
            }

            //先将所有客户自定义属性设置为不可见
            for (int i = 0; i < 5; i++)
            {
                grd.Columns[intIndexCustomField1 + i].Visibility = Visibility.Collapsed;
            }

            if (custom.is_visible1)
            {
                grd.Columns[intIndexCustomField1].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1].Header = custom.name1;
            }

            if (custom.is_visible2)
            {
                grd.Columns[intIndexCustomField1 + 1].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 1].Header = custom.name2;
            }
            if (custom.is_visible3)
            {
                grd.Columns[intIndexCustomField1 + 2].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 2].Header = custom.name3;
            }
            if (custom.is_visible4)
            {
                grd.Columns[intIndexCustomField1 + 3].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 3].Header = custom.name4;
            }
            if (custom.is_visible5)
            {
                grd.Columns[intIndexCustomField1 + 4].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 4].Header = custom.name5;
            }

        }

        /// <summary>
        /// Shows or collapses each of the five text boxes from the same settings record used by the
        /// grid version, so a form and its grid agree on which custom fields exist.
        /// </summary>
        public static void InitCustomFiled(int intMsgID, System.Windows.Controls.TextBox txt1, System.Windows.Controls.TextBox txt2, System.Windows.Controls.TextBox txt3, System.Windows.Controls.TextBox txt4, System.Windows.Controls.TextBox txt5)
        {
            CustomFiledNameAndVisible custom = GetCustomFiledNameAndVisible(intMsgID);

            if (custom == null)
            {
                return;
            }

            if (custom.is_visible1)
            {
                txt1.Visibility = Visibility.Visible;
            }
            else
            {
                txt1.Visibility = Visibility.Collapsed;
            }

            if (custom.is_visible2)
            {
                txt2.Visibility = Visibility.Visible;
            }
            else
            {
                txt2.Visibility = Visibility.Collapsed;
            }

            if (custom.is_visible3)
            {
                txt3.Visibility = Visibility.Visible;
            }
            else
            {
                txt3.Visibility = Visibility.Collapsed;
            }

            if (custom.is_visible4)
            {
                txt4.Visibility = Visibility.Visible;
            }
            else
            {
                txt4.Visibility = Visibility.Collapsed;
            }
            if (custom.is_visible5)
            {
                txt5.Visibility = Visibility.Visible;
            }
            else
            {
                txt5.Visibility = Visibility.Collapsed;
            }

            // Hints are set on all five boxes, hidden ones included, so a box that later becomes
            // visible already carries its caption.
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txt1, custom.name1);
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txt2, custom.name2);
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txt3, custom.name3);
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txt4, custom.name4);
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txt5, custom.name5);

        }


        /// <summary>
        /// True only for an online trial on server 1; the secondary check below covers every other
        /// ServerID, so the two are never true together, and both are false outside a trial.
        /// </summary>
        public static bool IsUsingTrialPrimarySever()
        {
            bool blnReturn = false;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true && gVar.ServerID == 1)
                {
                    blnReturn = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        public static bool IsUsingTrialSecondaryServer()
        {
            bool blnReturn = false;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial == true && gVar.ServerID != 1)
                {
                    blnReturn = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        /// <summary>
        /// Returns a comma list of distinct customer IDs whose contact person, tel, email or fax
        /// matches the keywords, limited to the current owner. GROUP_CONCAT yields a single row,
        /// and MySQL truncates its output at group_concat_max_len, so very large matches can be cut
        /// short.
        /// </summary>
        public static string GetAllCustomerIDByContactInfo(string strKeywords)
        {
            string strValue = "";
            try
            {
                //等下在接收返回值时，若为空表返回的是数据库对象，不是null，所以直接赋值为("")
                string strSQL = "select group_concat(distinct customer_supplier_contact.customer_supplier_id separator ',') " +
                  " from customer_supplier_contact " +
                  " inner join customer_supplier on customer_supplier_contact.customer_supplier_id=customer_supplier.row_id " +
                  " where customer_supplier_contact.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.type=" + gConst.TYPE_CUSTOMER.ToString();

                strSQL = strSQL + " and (customer_supplier_contact.contact like " + gFun.SqlLike(strKeywords) +
                                      " or customer_supplier_contact.tel like " + gFun.SqlLike(strKeywords) +
                                      " or customer_supplier_contact.email like " + gFun.SqlLike(strKeywords) +
                                      " or customer_supplier_contact.fax like " + gFun.SqlLike(strKeywords) + ")";

                // When no contact matches, GROUP_CONCAT yields SQL NULL, which is handled as
                // described in the existing comment. A null from the cleanup step is also turned
                // into "", so callers always receive a string.
                strValue = gFun.RemoveExtraChar(MysqlClass.GetOneFieldValue(strSQL, false), ",");
                if (strValue == null)
                {
                    strValue = "";
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }

        /// <summary>
        /// Same as the customer version but reads customer_supplier_addr and requires the supplier
        /// type. Only contact, tel and email are tested here, with no fax column.
        /// </summary>
        public static string GetAllSupplierIDByContactInfo(string strKeywords)
        {
            string strValue = "";
            try
            {
                //等下在接收返回值时，若为空表返回的是数据库对象，不是null，所以直接赋值为("")
                string strSQL = "select group_concat(distinct customer_supplier_addr.customer_supplier_id separator ',') " +
                  " from customer_supplier_addr " +
                  " inner join customer_supplier on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id " +
                  " where customer_supplier_addr.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.type=" + gConst.TYPE_SUPPLIER.ToString();

                strSQL = strSQL + " and (customer_supplier_addr.contact like " + gFun.SqlLike(strKeywords) +
                                      " or customer_supplier_addr.tel like " + gFun.SqlLike(strKeywords) +
                                      " or customer_supplier_addr.email like " + gFun.SqlLike(strKeywords) + ")";


                strValue = gFun.RemoveExtraChar(MysqlClass.GetOneFieldValue(strSQL, false), ",");
                if (strValue == null)
                {
                    strValue = "";
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strValue;
        }


        /// <summary>
        /// Counts the items that carry a GoodsID; items whose GoodsID is null are not counted.
        /// </summary>
        public static int GetTotalRows(System.Collections.ObjectModel.ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int i;
            int intTotalRows = 0;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        intTotalRows++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intTotalRows;
        }

        //返回匹配当前序号商品所在的位置
        public static int GetIndexOfmcolGoods(System.Collections.ObjectModel.ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strSN)
        {
            // Compares SN with exact string equality and returns the first match, or -1 when none
            // matches. An item with a null SN throws inside the loop, the error is shown, and -1
            // is returned unless a match came earlier.
            int intReturn = -1;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        intReturn = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intReturn;
        }

        /// <summary>
        /// Like the index lookup, but it skips items without a GoodsID and returns that ID, or null
        /// when no such item has the given SN.
        /// </summary>
        public static string GetGoodsIDFromSN(System.Collections.ObjectModel.ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strSN)
        {
            int i;
            string strReturn = null;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strReturn = mcolGoodsChose[i].GoodsID;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        //为点货时改变记录后，定位错误
        public static void SetMinHeightGrid(System.Windows.Controls.DataGrid grd, System.Windows.Controls.TextBox txtDesc, System.Windows.Controls.ScrollViewer srcBottom)
        {

            // Stretches the grid's minimum height so the description box ends just above the
            // bottom controls. Each position is taken relative to the control's own parent, and a
            // parent that is not a Visual makes the transform fail, which is shown as an error.
            try
            {

                //txtDesc final top
                System.Windows.Point point1 = txtDesc.TransformToAncestor(txtDesc.Parent as Visual).Transform(new System.Windows.Point(0, 0));

                //srcBottom top
                System.Windows.Point point2 = srcBottom.TransformToAncestor(srcBottom.Parent as Visual).Transform(new System.Windows.Point(0, 0));

                double dblHeightOfCurrentTxtDesc = txtDesc.ActualHeight;
                double dblExtraOfGrid = 25; //25=grid的margin(10)+对bottom2控件组的margin(10)+1个像素

                // Example: with the bottom viewer at Y 900, the description at Y 300, description
                // height 100 and the extra 25, the gap is 900 - (300 + 100 + 25) = 475. A grid 150
                // high then gets MinHeight 625.
                double dblFinalHeight = point2.Y - (point1.Y + dblHeightOfCurrentTxtDesc + dblExtraOfGrid);//注：这个值可能是负数

                if (dblFinalHeight > 0)
                {
                    grd.MinHeight = grd.ActualHeight + dblFinalHeight;
                }

                //再进行微调，若无记录时grid的高度也会相应变小，不能用事件处理onloaded和onsize，应用最大化窗体或变换窗体大小来实时获取数据grid的高度
                if ((dblFinalHeight > 0 && grd.MinHeight < 200) || dblFinalHeight <= 0)
                {
                    // Example: with a gap of 40 and a grid 100 high, MinHeight would be 140, below
                    // 200, so it becomes 450; a gap of -10 also gives 450.
                    grd.MinHeight = 450;//基本是一个记录的高度
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        //公用方法，滚动加速
        public static void ScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Replaces the default wheel scrolling with a step of one full wheel Delta in
            // device-independent pixels, where a standard notch is 120. Marking the event handled
            // stops the built-in scroll from also running. The handler must be attached to a
            // ScrollViewer, or the cast fails and the error is shown.
            try
            {
                e.Handled = true;

                ScrollViewer scrollviewer = (ScrollViewer)sender;

                // A positive Delta (wheel away from the user) lowers the offset and scrolls up.
                // For example, offset 500 with Delta 120 moves to 380.
                scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
