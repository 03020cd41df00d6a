/*
 * Reads pricing, print and barcode settings from MySQL over the shared MysqlClass.Connection and
 * uses them, with the system parameters in gVar, to fill WPF combo boxes, a DataGrid's
 * user-defined goods columns and summary text blocks. Purchase prices come from the goods row
 * first, and then from the newest purchase-receipt row in stock_io when the goods row gives
 * nothing usable. Print settings are read from sys_para_print into gVar.gcolPrintParas, and
 * LoadSysParaPrint seeds that table with default rows for the owner when none come back, then
 * reads it again. Most methods catch every exception, show its message in a MessageBox and return
 * normally, so on failure the caller gets a default result or a control left partly filled. State
 * shared across calls lives in gVar: the owner ID, the cached delivery-status table, the print
 * parameter list and the barcode parameters.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Media;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ServiceProcess;
namespace seltalor.MyClass
{
    partial class sysFun
    {
        //获取对应物品/单位/最近采购价(扣除采购税、扣除折扣后的单价)
        public static string GetLatestPurchasePrice(string strGoodsID, string strUnitID, bool blnIsSmallUnit)
        {
            // strPP carries the price as text between the two lookups, while decPP holds the
            // rounded number that the finally block turns into the return value.
            string strPP = null;
            decimal decPP = 0;
            string strSQL;
            MySqlDataReader msdr = null;
            // Set when the goods row yields no price or a zero price, which sends the method on to
            // the purchase-receipt history.
            bool blnNoGoodsPrice = false;
            try
            {
                strSQL = "select purchase_price,purchase_price_big_unit,unit_conversion_rate from goods where goods_id=@goods_id";
                MySqlCommand cmdGoods = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmdGoods.Parameters.AddWithValue("@goods_id", strGoodsID);
                msdr = cmdGoods.ExecuteReader();
                if (msdr.Read())
                {
                    // A small-unit request reads purchase_price and a big-unit request reads
                    // purchase_price_big_unit, both rounded to the system price decimal places.
                    if (blnIsSmallUnit)
                    {
                        strPP = gFun.MyRound(decimal.Parse(msdr["purchase_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                    else
                    {
                        strPP = gFun.MyRound(decimal.Parse(msdr["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        if (strPP == null || strPP.Length <= 0)
                        {
                            // Derives a big-unit price from the conversion rate times the
                            // small-unit price, each rounded first: a rate of 12 and a price of
                            // 1.50 give 18.00 at two price decimals.
                            decimal decConveriosnRate = gFun.MyRound(decimal.Parse(msdr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                            decimal decPurchasePrice = gFun.MyRound(decimal.Parse(msdr["purchase_price"].ToString()), gVar.SysPara.PriceDP);
                            strPP = gFun.MyRound(decConveriosnRate * decPurchasePrice, gVar.SysPara.PriceDP).ToString();
                        }
                    }
                }
                // The reader is closed before the second command runs, because MySQL Connector/NET
                // allows only one open reader per connection and both commands use the same shared
                // connection.
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
                // A zero price counts the same as a missing one, so goods priced at 0 still fall
                // through to the receipt history.
                if (strPP == null || strPP.Length <= 0)
                {
                    blnNoGoodsPrice = true;
                }
                else
                {
                    decPP = gFun.MyRound(decimal.Parse(strPP), gVar.SysPara.PriceDP);
                    if (decPP == 0)
                    {
                        blnNoGoodsPrice = true;
                    }
                }
                if (blnNoGoodsPrice)
                {
                    // Takes price_after_discount from the newest purchase-receipt row for this
                    // goods and unit, ordered by voucher_date. Unlike the goods query, this lookup
                    // also filters on unit_id, so the unit passed in matters here.
                    strSQL = "select price_after_discount from stock_io where goods_id=@goods_id and unit_id=@unit_id and voucher_type_id=" + gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + " order by voucher_date desc  limit 0,1 ";
                    MySqlCommand cmdStock = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmdStock.Parameters.AddWithValue("@goods_id", strGoodsID);
                    cmdStock.Parameters.AddWithValue("@unit_id", strUnitID);
                    object objPP = cmdStock.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches and DBNull when the column is
                    // empty, and both end as a price of 0.
                    strPP = (objPP == null || objPP == DBNull.Value) ? null : objPP.ToString();
                    if (strPP == null || strPP.Length <= 0)
                    {
                        decPP = 0;
                    }
                    else
                    {
                        decPP = gFun.MyRound(decimal.Parse(strPP), gVar.SysPara.PriceDP);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed, and the finally block still builds the return
                // value from whatever decPP holds at that point.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
                // The caller only ever receives null or a non-zero price string. For example, a
                // goods price of 0 with no receipt rows returns null, and a goods price of 3.20
                // returns "3.20" without running the second query.
                if (decPP == 0)
                {
                    strPP = null;
                }
                else
                {
                    strPP = decPP.ToString();
                }
            }
            return strPP;
        }
        //更新DataGridView的自定义信息标题
        public static void UpdateUDFTitle(DataGrid grd, int intStartIndex)
        {
            // Five consecutive columns from intStartIndex map in order to goods UDF1 to UDF5. Each
            // column is shown with its configured name as the header, or collapsed, in which case
            // its header is left as it was. The grid needs at least intStartIndex + 5 columns. If
            // it has fewer, the index access throws and the error is shown, while the columns
            // already handled keep their new state.
            try
            {
                //自定义信息
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                // Moves to the next column, so column order must match UDF1 to UDF5.
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //设置保存按钮的内容
        public static void SetSaveButtonContent(Button obtn, int intOPType)
        {
        }
        //汇总金额或者数量
        public static void SummaryAmount(DataSet ds, string strFiledName, TextBlock txt, bool blnIsAmount = true)
        {
            // Sums the named column over every row of the first table, rounds the total to the
            // amount or quantity decimal places, and writes it with group separators. For example,
            // 1200.5 and 300.25 with two amount decimals show as 1,500.75 under an English
            // culture. An empty or DBNull cell makes decimal.Parse throw, so the text block keeps
            // its old text.
            decimal decAmount = 0;
            try
            {
                string strValue;
                int intDP;
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    strValue = ds.Tables[0].Rows[i][strFiledName].ToString();
                    decAmount = decAmount + decimal.Parse(strValue);
                }

                if (blnIsAmount)
                {
                    intDP = gVar.SysPara.AmountDP;
                }
                else
                {
                    intDP = gVar.SysPara.QtyDP;
                }

                decAmount = gFun.MyRound(decAmount, intDP);

                // Builds a format such as "{0:N2}" from the chosen decimal places, so the output
                // follows the current culture's separators.
                txt.Text = string.Format("{0:N" + intDP.ToString() + "}",decAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadBrand(ComboBox cbo)
        {
            try
            {
                string strSQL;
                // Lists the current owner's brands sorted by name and passes the ID and name
                // columns to cboLoadFromDB for binding.
                strSQL = "select brand_id,brand_name from brand where owner_id=" + gVar.gstrOwnerID + " order by brand_name ";
                cboLoadFromDB(cbo, strSQL, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadYearAccountPeriod(ComboBox cbo)
        {
            try
            {
                // Adds eleven four-digit years, newest first. If the current year is Y, the items
                // run from Y down to Y - 10. Items are appended to whatever the box already holds.
                int i = System.DateTime.Now.Year - 10;
                int j;
                for (j = System.DateTime.Now.Year; j >= i; j--)
                {
                    cbo.Items.Add(string.Format("{0:D4}", j));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadMoth(ComboBox cbo)
        {
            try
            {
                int i;
                // Adds "1" to "12" without zero padding, appended to the existing items.
                for (i = 1; i <= 12; i++)
                {
                    cbo.Items.Add(i.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void cboLoadGoodsStatus(ComboBox cbo, int intDefaultIndex = 1)
        {
            try
            {
                // Clears the box and then adds three localized status texts, so the default index
                // refers to these three entries only.
                cbo.Items.Clear();
                cbo.Items.Add(gFun.ReadTextFromLanguage("10058"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10059"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10060"));
                cbo.SelectedIndex = intDefaultIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //Load special fields
        public static void cboLoadField(ComboBox cbo, int intDefaultIndex = 0)
        {
            int i;
            string strText = null;

            try
            {
                // A DataTable with a short field_id and a localized field_name lets the combo bind
                // by ID while it displays translated text. The loop builds eleven rows, each tied
                // to one SPECIAL_FIELD constant.
                DataTable dtbl = new DataTable();
                dtbl.Columns.Add(new DataColumn("field_id", typeof(System.Int16)));
                dtbl.Columns.Add(new DataColumn("field_name", typeof(System.String)));
                // Items must be empty before ItemsSource is assigned, because WPF throws when both
                // are in use.
                cbo.Items.Clear();
                for (i = 1; i <= 11; i++)
                {
                    DataRow dr = dtbl.NewRow();
                    switch (i)
                    {
                        case 1:
                            // The cast to short matches the Int16 type of the field_id column.
                            dr["field_id"] =(short)gConst.SPECIAL_FIELD_COST;
                            strText = gFun.ReadTextFromLanguage("10675");
                            break;
                        case 2:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_VALUATION_METHOD;
                            strText = gFun.ReadTextFromLanguage("10676");
                            break;
                        case 3:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_UNIT_PRICE;
                            strText = gFun.ReadTextFromLanguage("10677");
                            break;
                        case 4:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_VALUATION_EX_COST;
                            strText = gFun.ReadTextFromLanguage("10678");
                            break;
                        case 5:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_VALUATION_PRICE;
                            strText = gFun.ReadTextFromLanguage("10679");
                            break;
                        case 6:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_SALES_PRICE;
                            strText = gFun.ReadTextFromLanguage("10680");
                            break;
                        case 7:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_PURCHASE_PRICE;
                            strText = gFun.ReadTextFromLanguage("10681");
                            break;
                        case 8:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_YEAR_CUT_OFF_TIME;
                            strText = gFun.ReadTextFromLanguage("10682");
                            break;
                        case 9:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_MONTH_END_CUT_OFF;
                            strText = gFun.ReadTextFromLanguage("10683");
                            break;
                        case 10:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_WEEK_END_CUT_OFF;
                            strText = gFun.ReadTextFromLanguage("10684");
                            break;
                        case 11:
                            dr["field_id"] = (short)gConst.SPECIAL_FIELD_NORMAL;
                            strText = gFun.ReadTextFromLanguage("10685");
                            break;
                        default:
                            dr["field_id"] = -1;
                            strText = null;
                            break;
                    }
                    dr["field_name"] = strText;
                    dtbl.Rows.Add(dr);
                }
                cbo.ItemsSource = dtbl.DefaultView;
                // A default index at or past the row count leaves the selection unchanged.
                if (intDefaultIndex < dtbl.Rows.Count)
                {
                    cbo.SelectedIndex = intDefaultIndex;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Load pages
        public static void cboLoadPaging(ComboBox cbo, string strDefaultValue = "10", int intMaxRowsNumber = 500)
        {
            // Page sizes come from a fixed ladder from 10 to 2000. Only sizes no larger than
            // intMaxRowsNumber are offered, and 10 is always offered. For example, a maximum of
            // 500 offers 10, 20, 50, 100, 200 and 500.
            List<IDTextClass> lstPageSizes = new List<IDTextClass>();
            try
            {
                lstPageSizes.Add(new IDTextClass { id = "10", text = "10" });
                if (intMaxRowsNumber >= 20)
                {
                    lstPageSizes.Add(new IDTextClass { id = "20", text = "20" });
                }

                if (intMaxRowsNumber >= 50)
                {
                    lstPageSizes.Add(new IDTextClass { id = "50", text = "50" });
                }

                if (intMaxRowsNumber >= 100)
                {
                    lstPageSizes.Add(new IDTextClass { id = "100", text = "100" });
                }

                if (intMaxRowsNumber >= 200)
                {
                    lstPageSizes.Add(new IDTextClass { id = "200", text = "200" });
                }

                if (intMaxRowsNumber >= 500)
                {
                    lstPageSizes.Add(new IDTextClass { id = "500", text = "500" });
                }

                if (intMaxRowsNumber >= 1000)
                {
                    lstPageSizes.Add(new IDTextClass { id = "1000", text = "1000" });
                }

                if (intMaxRowsNumber >= 1500)
                {
                    lstPageSizes.Add(new IDTextClass { id = "1500", text = "1500" });
                }

                if (intMaxRowsNumber >= 2000)
                {
                    lstPageSizes.Add(new IDTextClass { id = "2000", text = "2000" });
                }

                cbo.ItemsSource = lstPageSizes;
                // A numeric default larger than the biggest offered size is clamped to it, so
                // "800" with a maximum of 500 becomes 500. A missing or non-numeric default
                // selects the first entry instead.
                if (strDefaultValue != null && strDefaultValue.Length > 0 && gFun.IsInt(strDefaultValue))
                {
                    int intValue = int.Parse(strDefaultValue);
                    if (intValue > int.Parse(lstPageSizes[lstPageSizes.Count - 1].id))
                    {
                        intValue = int.Parse(lstPageSizes[lstPageSizes.Count - 1].id);
                    }
                    cbo.SelectedValue = intValue;
                }
                else
                {
                    cbo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //初始化
        public static void InitcboIsTaxInclusive(ComboBox cbo, int intDocType)
        {
            // The combo is shown only for sales documents when both sales tax and taxed sales
            // prices are enabled, or for purchase documents when purchase tax is enabled. Any
            // other category hides it. The item with id "1" is preselected when the matching
            // tax-inclusive price setting is on, and id "0" is preselected otherwise.
            List<IDTextClass> lstTypes = new List<IDTextClass>();
            int intDefaultValue = 0;
            bool blnShowTaxInclusive = false;

            try
            {
                if (intDocType == gConst.DOC_CATEGORY_SALES) //销售
                {
                    //如果启用销售税，并且启用销售含税价
                    if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        blnShowTaxInclusive = true;
                        if (gVar.SysPara.IsSalesPriceTaxInclusive)
                        {
                            intDefaultValue = 1;
                        }
                    }
                }
                else if (intDocType == gConst.DOC_CATEGORY_PURCHASE)//采购
                {
                    //如果启用采购税
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        blnShowTaxInclusive = true;
                        if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                        {
                            intDefaultValue = 1;
                        }
                    }
                }
                if (blnShowTaxInclusive)
                {
                    cbo.Visibility = Visibility.Visible;
                    lstTypes.Add(new IDTextClass { id = "0", text = gFun.ReadTextFromLanguage("10572") });
                    lstTypes.Add(new IDTextClass { id = "1", text = gFun.ReadTextFromLanguage("10571") });
                    cbo.ItemsSource = lstTypes;
                    cbo.SelectedValue = intDefaultValue;
                }
                else
                {
                    cbo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //加载零售价类型文本
        public static string GetPriceLevelText(int intID)
        {
            // Searches gVar.lstPriceType linearly and compares each string id with the number's
            // text, so the first match wins. Returns an empty string when no entry matches or an
            // error occurs.
            string strText = "";
            try
            {
                for (int i = 0; i < gVar.lstPriceType.Count; i++)
                {
                    if (gVar.lstPriceType[i].id != null && gVar.lstPriceType[i].id.Equals(intID.ToString()))
                    {
                        strText = gVar.lstPriceType[i].text;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strText;
        }

        //读取需要打印的参数
        private static void LoadPrintParaFromDB()
        {
            string strSQL;

            MySqlDataReader msdr = null;
            int intSn = 0;
            try
            {
                // The global list is cleared before querying, so after an error it can be empty or
                // only partly filled.
                gVar.gcolPrintParas.Clear();
                // Payment receipt and payment voucher rows are always left out. Picking rows are
                // left out when there is no license, when the license disallows pickup, or when
                // picking is disabled. Invoice rows are left out unless the international version
                // is installed.
                strSQL = "select  * from sys_para_print where owner_id=" + gVar.gstrOwnerID + " and msg_id!=" + gConst.MSG_ID_PAYMENT_RECEIPT.ToString() + " and msg_id!=" + gConst.MSG_ID_PAYMENT_VOUCHER.ToString();

                if (gVar.gLicense == null ||
                    gVar.gLicense.CanUsePickup == 0 ||
                    !gVar.SysPara.EnabledPicking)
                {
                    strSQL = strSQL + " and  msg_id!= " + gConst.MSG_ID_PICKING.ToString();
                }

                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    strSQL = strSQL + " and  msg_id!= " + gConst.MSG_ID_INVOICE.ToString();
                }

                // Ordering by sort_id and then row_id fixes the order in which rows get their
                // running SN.
                strSQL = strSQL + " order by sort_id asc,row_id asc ";

                msdr = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                while (msdr.Read())
                {
                    // SN is a 1-based running number in query order and is kept apart from the
                    // database row_id.
                    intSn++;
                    PrintParaClass ppc = new PrintParaClass();
                    ppc.RowID = int.Parse(msdr["row_id"].ToString());
                    ppc.SN = intSn;
                    ppc.MsgID = int.Parse(msdr["msg_id"].ToString());
                    ppc.DocTypeName = GetDocTypeNameByMsgID(ppc.MsgID);
                    ppc.AllowFixRows = int.Parse(msdr["allow_fix_rows"].ToString());
                    ppc.IsFixRows = int.Parse(msdr["is_fix_rows"].ToString());
                    ppc.NumberOfRowsOrginal = int.Parse(msdr["number_of_rows"].ToString());
                    // The editable row count and the blank-row option apply only when fixed rows
                    // are both allowed and switched on. Otherwise NumberOfRows is blank and
                    // blank-row insertion is off, while NumberOfRowsOrginal always keeps the
                    // stored number.
                    if (ppc.AllowFixRows == 1 && ppc.IsFixRows == 1)
                    {
                        ppc.NumberOfRows = msdr["number_of_rows"].ToString();
                        ppc.IsInsertBlankRows = int.Parse(msdr["is_insert_blank_rows"].ToString());
                    }
                    else
                    {
                        ppc.NumberOfRows = "";
                        ppc.IsInsertBlankRows = 0;
                    }
                    ppc.IsAutoFitRowHeight = int.Parse(msdr["is_autofit_row_height"].ToString());
                    gVar.gcolPrintParas.Add(ppc);
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
            }
        }

        //插入打印参数到数据库
        private static bool InsertSysParaPrint()
        {
            bool blnInserted = false;
            try
            {

                // All default rows go into one multi-row INSERT. Each value tuple follows the
                // column order owner_id, msg_id, allow_fix_rows, is_fix_rows, number_of_rows,
                // is_insert_blank_rows, is_autofit_row_height and remark.
                string strSQL = "insert into sys_para_print (owner_id,msg_id,allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height,remark) values ";

                //报价单
                strSQL = strSQL + "(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_QTN.ToString() + ",1,0," + gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE.ToString() + ",0,1,'Quotation')";
                //销售订单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_SO.ToString() + ",1,0," + gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE.ToString() + ",0,1,'sales order')";
                //Invoice
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_INVOICE.ToString() + ",1,0," + gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE.ToString() + ",0,1,'invoice')";

                //销货单
                int intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_SB.ToString(), 0);
                // A stored value of 0 means the local ini had no row count under the sales-bill
                // message ID, so the key is read again under "sb" with the default rows per page
                // as the fallback.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", "sb", gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                int intUseBlankRow = gVar.giniLocal.ReadInt("use_blank_row", gConst.MSG_ID_SB.ToString(), 0);
                // The sales bill row turns fixed rows on (1,1) and uses the row count and
                // blank-row flag read from the local ini.
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_SB.ToString() + ",1,1," + intRows.ToString() + "," + intUseBlankRow.ToString() + ",1,'bill of sale')";

                //销售小票
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_POS.ToString() + ",0,0,0,0,0,'sales receipts')";

                //销货退回单
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_SB.ToString(), 0);
                // The sales return row reuses the same ini entries, keyed by the sales-bill
                // message ID, for its row count and blank-row flag.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", "sb", gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                intUseBlankRow = gVar.giniLocal.ReadInt("use_blank_row", gConst.MSG_ID_SB.ToString(), 0);
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_SR.ToString() + ",1,1," + intRows.ToString() + "," + intUseBlankRow.ToString() + ",1,'Sales Return')";

                //配货单
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_PICKING.ToString(), 0);
                // The picking row count comes from the ini under the picking message ID, and its
                // blank-row flag is always 0.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_PICKING.ToString(), gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PICKING.ToString() + ",1,1," + intRows.ToString() + ",0,1,'picking')";

                //采购订单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PO.ToString() + ",1,0,0,0,1,'PO')";

                //收货单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PURCHASE_RECEIPT.ToString() + ",1,0," + gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE.ToString() + ",0,1,'Receive items')";

                //采购退货
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PURCHASE_RETURN.ToString() + ",1,0," + gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE.ToString() + ",0,1,'Purchase Return')";

                //收款单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PAYMENT_RECEIPT.ToString() + ",1,0,0,0,1,'receive payment')";

                //付款单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_PAYMENT_VOUCHER.ToString() + ",1,0,0,0,1,'make payment')";

                //客户对账单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_CUSTOMER_STATEMENT.ToString() + ",0,0,0,0,1,'customer statement')";

                //供应商对账单
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_SUPPLIER_STATEMENT.ToString() + ",0,0,0,0,1,'supplier statement')";

                //盘盈单
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INTERNAL_GOODS_RECEIPT.ToString(), 0);
                // The internal stock-in row follows the same read-then-fallback pattern, keyed by
                // its own message ID.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INTERNAL_GOODS_RECEIPT.ToString(), gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_INTERNAL_GOODS_RECEIPT.ToString() + ",1,1," + intRows.ToString() + ",0,1,'Internal Stock In')";

                //报废单
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INVENTORY_GOODS_ISSUE.ToString(), 0);
                // The internal stock-out row reads its row count under its own message ID, with
                // the default rows per page as the fallback.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INVENTORY_GOODS_ISSUE.ToString(), gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_INVENTORY_GOODS_ISSUE.ToString() + ",1,1," + intRows.ToString() + ",0,1,'Internal Stock Out')";

                //调拨单
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INVENTORY_TRANSFER.ToString(), 0);
                // The inventory transfer row reads its row count the same way, under its own
                // message ID.
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", gConst.MSG_ID_INVENTORY_TRANSFER.ToString(), gConst.DEFAULT_PRINT_ROWS_OF_GOODS_EACH_PAGE);
                }
                strSQL = strSQL + ",(" + gVar.gstrOwnerID + "," + gConst.MSG_ID_INVENTORY_TRANSFER.ToString() + ",1,1," + intRows.ToString() + ",0,1,'inventory transfter')";

                // ExecuteSQL's affected-row count decides success, so any inserted row counts as
                // true.
                blnInserted = MysqlClass.ExecuteSQL(strSQL, null, false) > 0;

                if (blnInserted)
                {
                    // Records in the local ini, under the owner ID, that the seed rows were
                    // written. The flag is only written by this method.
                    gVar.giniLocal.WriteInt("ALREADY_INSERT_SYS_PARA_PRINT", gVar.gstrOwnerID, 1);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnInserted;
        }

        //加载单据参数中打印参数
        public static void LoadSysParaPrint()
        {
            try
            {
                // Reads the settings once. If nothing comes back, the table is seeded and read a
                // second time. If the insert fails, the method returns with the list still empty.
                LoadPrintParaFromDB();
                if (gVar.gcolPrintParas.Count <= 0)
                {
                    if (!InsertSysParaPrint())
                    {
                        return;
                    }
                    LoadPrintParaFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing unless delivery status is enabled. Otherwise it binds the cached
        /// gVar.dtblDeliveryStatus and reloads that cache from the database when needed.
        /// </summary>
        public static void cboLoadDeliveryStatus(int intMsgID, ComboBox cbo, bool blnRefershData = false)
        {
            string strDS = null;
            try
            {
                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    //是否要更新数据
                    if (!blnRefershData && gVar.dtblDeliveryStatus != null)
                    {
                        // The cached table holds one extra blank row at the top, so its row count
                        // minus one is compared with the owner's count in the database. For
                        // example, a cache of 6 rows matches 5 statuses, while a count of 6 forces
                        // a reload.
                        string strN = MysqlClass.GetOneFieldValue("select count(*) from delivery_status  where owner_id = " + gVar.gstrOwnerID, false);
                        if (strN == null || strN.Length <= 0)
                        {
                            strN = "0";
                        }
                        if (gVar.dtblDeliveryStatus.Rows.Count - 1 != int.Parse(strN))
                        {
                            blnRefershData = true;
                        }
                    }
                    // Reloads when asked to, when there is no cache, or when the cached table has
                    // no rows.
                    if (blnRefershData || gVar.dtblDeliveryStatus == null || gVar.dtblDeliveryStatus.Rows.Count <= 0)
                    {
                        if (gVar.dtblDeliveryStatus != null)
                        {
                            gVar.dtblDeliveryStatus = null;
                        }

                        // Keeps the current selection so it can be restored after rebinding. The
                        // selection is kept only on the reload path, so without a reload the ini
                        // default is applied instead.
                        if (cbo.SelectedValue != null)
                        {
                            strDS = cbo.SelectedValue.ToString();
                        }
                        gVar.dtblDeliveryStatus = MysqlClass.GetDataTable("select distinct row_id,note from delivery_status  where owner_id=" + gVar.gstrOwnerID + " order by row_id ");
                        // The blank row inserted at index 0 offers an empty choice and is the
                        // reason the count check above subtracts one.
                        DataRow dr = gVar.dtblDeliveryStatus.NewRow();
                        gVar.dtblDeliveryStatus.Rows.InsertAt(dr, 0);
                    }
                    cbo.ItemsSource = gVar.dtblDeliveryStatus.DefaultView;
                    if (strDS != null)
                    {
                        cbo.SelectedValue = strDS;
                    }
                    else
                    {
                        // Falls back to the value saved for this message ID and user, with "-1" as
                        // the default when none is stored.
                        cbo.SelectedValue = ReadIniByMsgIDAndUser(intMsgID, "DELIVERY_STATUS", "-1");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //加载条码参数
        public static void LoadBarcodeParameters()
        {
            MySqlDataReader msdr = null;
            try
            {
                // Creates the shared barcode parameter object on first use. If the owner has no
                // max_barcode row, its fields keep their earlier values.
                if (gVar.BarcodePara == null)
                {
                    gVar.BarcodePara = new BarcodeClass();
                }
                // Only the first row returned for the owner is read. The finally block closes the
                // reader on every path.
                msdr = new MySqlCommand("select *  from max_barcode where owner_id=" + gVar.gstrOwnerID, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (msdr.Read())
                {
                    gVar.BarcodePara.prefix_type =  int.Parse(msdr["prefix_type"].ToString());
                    gVar.BarcodePara.len_of_barcode = int.Parse(msdr["len_of_barcode"].ToString());
                    gVar.BarcodePara.max_number = int.Parse(msdr["max_number"].ToString());
                    gVar.BarcodePara.fixed_prefix = msdr["fixed_prefix"].ToString();
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
            }
        }
    }
}
