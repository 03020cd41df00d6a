/*
 * Assigns generated barcodes to the current owner's goods that have none, and saves the highest
 * number used in max_barcode. On open, the window does three things: it counts the goods without a
 * barcode, loads the barcode parameters and sets the year or fixed prefix option, and it previews
 * the next barcode. On generate, it reloads the parameters and reads the existing barcodes and the
 * goods without one. It then writes batched update statements inside one transaction, skipping
 * numbers that are already taken. The finally block commits only if every goods row was updated
 * and max_barcode was written; otherwise it rolls back.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Barcode.xaml 的互動邏輯
    /// </summary>
    public partial class BarcodeGen : System.Windows.Window
    {
        /// <summary>
        /// InitializeComponent must run first so the named controls exist before InitCtrls fills
        /// them.
        /// </summary>
        public BarcodeGen()
        {
            InitializeComponent();
            InitCtrls();
        }

        /// <summary>
        /// Uses the same barcode-is-NULL-or-empty condition as GetDataTableOfNonExistent. On error
        /// the message is shown and the count text is left unchanged.
        /// </summary>
        private void GetTotalNonExistent()
        {
            try
            {
                string strSQL = "select count(goods_id) from goods" +
                    " where owner_id=" + gVar.gstrOwnerID + " and (barcode is null or length(barcode)=0)";
                txtTotalNonExistent.Text = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void InitCtrls()
        {
            try
            {
                GetTotalNonExistent();
                // Fills gVar.BarcodePara, which the prefix-type check below and GetNextBarcode
                // both read.
                sysFun.LoadBarcodeParameters();
                if (gVar.BarcodePara.prefix_type == gConst.BARCODE_PREFIX_TYPE_YEAR)//year
                {
                    rdoYear.IsChecked = true;
                }
                else//fixed
                {
                    rdoFix.IsChecked = true;
                }
                // Setting IsChecked raises Checked only when the value changes. The direct call
                // fills the prefix box even when the button was already checked.
                HandlePrefixType();
                txtNextBarcode.Text = GetNextBarcode();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Shows only a preview: prefix text plus the stored max_number + 1, padded to nine digits.
        /// For example, prefix 1234 and max_number 41 give 1234000000042. Generation may skip
        /// numbers that already exist, so the first barcode actually assigned can be higher.
        /// </summary>
        private string GetNextBarcode()
        {
            return txtPrefix.Text+(gVar.BarcodePara.max_number+1).ToString("000000000");
        }
        /// <summary>
        /// Year mode puts in the current year and locks the box. Fixed mode restores the saved
        /// fixed_prefix and lets it be edited. Either assignment raises txtPrefix_TextChanged,
        /// which refreshes the preview.
        /// </summary>
        private void HandlePrefixType()
        {
            try
            {
                if (rdoYear.IsChecked ?? false)//可空型別賦值給bool要這樣寫
                {
                    //若是依年份產生條碼則自動帶入當前年,並設為readonly
                    txtPrefix.Text = gFun.GetCurYear();
                    txtPrefix.IsEnabled = false;
                }
                else
                {
                    //若是固定前綴則帶入值
                    txtPrefix.Text = gVar.BarcodePara.fixed_prefix;
                    txtPrefix.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The goods_code order sets the order in which numbers are handed out. Returns null after
        /// showing the message if the query fails.
        /// </summary>
        private DataTable GetDataTableOfNonExistent()
        {
            DataTable dt = null;
            try
            {
                dt = MysqlClass.GetDataTable("select distinct goods_id from goods where " +
                    "owner_id=" + gVar.gstrOwnerID +" and (barcode is null or length(barcode)=0) order by " + 
                    "goods_code asc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Supplies the non-empty barcodes that ExistBarcode checks candidates against. Returns
        /// null after showing the message on error.
        /// </summary>
        private DataTable GetDataTableOfExistingBarcode()
        {
            DataTable dt = null;
            try
            {
                dt = MysqlClass.GetDataTable("select distinct goods_id,barcode from goods where " +
                    "owner_id=" + gVar.gstrOwnerID + " and (length(barcode)>0) order by " +
                    "barcode asc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Linear scan that compares exact strings. Returns false when no row matches, or when the
        /// scan throws (for example when dtExist is null), after showing the error.
        /// </summary>
        private bool ExistBarcode(string strBarcode,DataTable dtExist)
        {
            int i;
            bool blnResult=false;
            try
            {
                for (i=0;i< dtExist.Rows.Count; i++)
                {
                    if (strBarcode.Equals(dtExist.Rows[i]["barcode"].ToString()))
                    {
                        blnResult =true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        private void btnGen_Click(object sender, RoutedEventArgs e)
        {
            MySqlTransaction trans = null;
            bool blnResult = false;

            // dtNonExisted must be initialised because the finally block reads it, and C# definite
            // assignment requires a value on every path.
            DataTable dtExist,dtNonExisted = null;
            int intBarcodePrefixType, intMaxNumber,i,intExecRecNum;
            int intAffectedRec = 0;
            int intIntAffectedRec = 0;
            string strBarcode,strPrefix = "";
            string strSQLs = "";
            try
            {
                (sender as Button).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                string strSQL;

                if(rdoYear.IsChecked??false)
                {
                    intBarcodePrefixType = gConst.BARCODE_PREFIX_TYPE_YEAR;//依年份
                }
                else
                {
                    intBarcodePrefixType = gConst.BARCODE_PREFIX_TYPE_FIXED;//固定前綴
                }
                strPrefix = txtPrefix.Text;
                // The prefix must be exactly four characters and pass gFun.IsInt. Returning here
                // happens before any transaction exists, so the finally block only restores the
                // button and cursor.
                if(strPrefix.Length!=4 || !gFun.IsInt(strPrefix))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11672"));
                    return;
                }

                sysFun.LoadBarcodeParameters();//從資料庫讀取條碼參數,避免浪費號碼
                // Numbering continues from the freshly read max_number, not from the value loaded
                // when the window opened.
                intMaxNumber = gVar.BarcodePara.max_number;
                //取得現有條碼
                dtExist = GetDataTableOfExistingBarcode();
                //取得未存在商品
                dtNonExisted = GetDataTableOfNonExistent();
                // Nothing to assign. Returns before a transaction is opened.
                if(dtNonExisted.Rows.Count==0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11671"));
                    return;
                }

                // Every goods update and the max_barcode write share this transaction, so the
                // finally block can commit or roll back all of them together.
                trans = MysqlClass.Connection.BeginTransaction();
                intExecRecNum = 0;
                for (i=0;i<dtNonExisted.Rows.Count;i++)
                {
                    intExecRecNum++;
                    if (strSQLs.Length > 0)
                    {
                        // Statements are joined with semicolons and sent as one batch to
                        // ExecuteSQL.
                        strSQLs += ";";
                    }

                    //找出可用號碼
                    do
                    {
                        // The do-while increments at least once. For example, with max_number 41
                        // and 1234000000042 already taken, it tries 42, finds it in dtExist, and
                        // uses 43. Numbers assigned in this run are not added to dtExist, but
                        // intMaxNumber only grows, so they cannot repeat.
                        intMaxNumber += 1;
                        strBarcode = strPrefix+ intMaxNumber.ToString("000000000");
                    }
                    while (ExistBarcode(strBarcode, dtExist));

                    // The update repeats the empty-barcode condition, so a row that got a barcode
                    // after it was read is left alone. That row then adds nothing to the affected
                    // count.
                    strSQLs = strSQLs + "update goods set barcode=" + gFun.SngQuote(strBarcode) +
                        " where goods_id=" + dtNonExisted.Rows[i]["goods_id"].ToString()+ " and owner_id=" + gVar.gstrOwnerID +
                        " and (barcode is null or length(barcode)=0)";
                    // Flushes the batch once gConst.MAX_NUMBER_OF_SQL statements have been
                    // collected. A negative result returns with blnResult false, so the finally
                    // block rolls back.
                    if (intExecRecNum >= gConst.MAX_NUMBER_OF_SQL)
                    {
                        intAffectedRec = MysqlClass.ExecuteSQL(strSQLs, trans);
                        if (intAffectedRec < 0)
                        {
                            return;
                        }
                        intIntAffectedRec += intAffectedRec;
                        intExecRecNum = 0;
                        strSQLs = "";
                    }
                }
                //執行未到500筆前的剩餘記錄數
                if(strSQLs.Length>0)
                {
                    // Flushes the last partial batch. A negative result again leads to rollback.
                    intAffectedRec = MysqlClass.ExecuteSQL(strSQLs, trans);
                    if (intAffectedRec < 0)
                    {
                        return;
                    }
                    intIntAffectedRec += intAffectedRec;
                }
                // intIntAffectedRec is the sum of the ExecuteSQL results. If, say, 3 goods were
                // read but only 2 rows were updated, blnResult stays false and every update is
                // rolled back.
                if (intIntAffectedRec == dtNonExisted.Rows.Count)//全部記錄都有執行到才進行更新條碼號碼
                {
                    // Updates the owner's max_barcode row if one exists, and inserts it otherwise.
                    strSQL = "select owner_id from max_barcode where owner_id=" + gVar.gstrOwnerID;
                    if (MysqlClass.ExistedData(strSQL))
                    {
                        // intMaxNumber is the last number actually used, so the next preview and
                        // run start after it. fixed_prefix is written only in fixed mode, so a
                        // year run keeps the saved fixed prefix.
                        strSQL = "update max_barcode set max_number" + 
                            "=" + intMaxNumber.ToString() + ",prefix_type=" + intBarcodePrefixType.ToString();
                        if (intBarcodePrefixType == gConst.BARCODE_PREFIX_TYPE_FIXED) //固定前綴
                        {
                            strSQL = strSQL + ",fixed_prefix=" + gFun.SngQuote(strPrefix);
                        }
                        strSQL = strSQL + " where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        // The column list and the values list must gain fixed_prefix under the
                        // same condition to stay aligned.
                        strSQL = "insert into max_barcode(owner_id,max_number" + 
                            ",prefix_type";
                        if (intBarcodePrefixType == gConst.BARCODE_PREFIX_TYPE_FIXED) //固定前綴
                        {
                            strSQL = strSQL + ",fixed_prefix"; 
                        }
                        strSQL = strSQL + ") values(" + gVar.gstrOwnerID + "," + intMaxNumber.ToString() + "," + intBarcodePrefixType.ToString();
                        if (intBarcodePrefixType == gConst.BARCODE_PREFIX_TYPE_FIXED) //固定前綴
                        {
                            strSQL = strSQL + "," + gFun.SngQuote(strPrefix);
                        }
                        strSQL += ")";
                    }
                    intAffectedRec = MysqlClass.ExecuteSQL(strSQL, trans);
                    if (intAffectedRec < 0)
                    {
                        return;
                    }
                    blnResult = true;
                }
                else
                {
                    blnResult = false;
                }
                return;//有return值在finaly事件中執行


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // trans is null when validation returned early or BeginTransaction threw, so there
                // is nothing to commit or roll back.
                if (trans != null)
                {
                    if (blnResult)
                    {
                        trans.Commit();
                        // Runs only after commit, so a rolled-back run changes neither the flag
                        // nor the displayed count and preview.
                        gVar.NeedRefreshGoods_Goods = true;

                        GetTotalNonExistent();
                        sysFun.LoadBarcodeParameters();
                        // Reloaded parameters now hold the saved max_number, so the preview moves
                        // past the numbers just assigned.
                        txtNextBarcode.Text = GetNextBarcode();
                        MessageBox.Show(gFun.ReadTextFromLanguage("11673") + dtNonExisted.Rows.Count.ToString());
                    }
                    else
                    {
                        trans.Rollback();
                    }
                }
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void rdoYear_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while InitializeComponent is still building the window, before
            // txtPrefix is assigned. The null check skips that call.
            if (txtPrefix == null)
            {
                return;
            }
            HandlePrefixType();
        }

        private void rdoFix_Checked(object sender, RoutedEventArgs e)
        {
            if (txtPrefix == null)
            {
                return;
            }
            HandlePrefixType();
        }

        private void txtPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against TextChanged firing before the controls exist or before BarcodePara
            // has been loaded.
            if (gVar.BarcodePara != null && txtNextBarcode!=null)
            {
                txtNextBarcode.Text = GetNextBarcode();
            }
        }

        private void txtPrefix_KeyDown(object sender, KeyEventArgs e)
        {
            // The result of gFun.AllowTextBoxDecimal becomes e.Handled; true stops the key from
            // reaching the box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false);
        }
    }
}
