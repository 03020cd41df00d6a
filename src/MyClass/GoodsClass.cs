using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// A goods id (as collected by the cost recalculation), and the goods helpers: goods codes and
    /// ids, brands, and the goods category tree. Categories form a tree in goods_category: one
    /// root per owner at level 0 and user categories at levels 1 to gConst.MAX_CATEGORY_LEVEL.
    /// Tree nodes carry "category_id-level-system flag" in the column id_level_issys.
    /// </summary>
    public class GoodsClass
    {
        public int GoodsID { get; set; }

        private static MySqlCommand NewCommand(string strSQL, MySqlTransaction trans = null)
        {
            MySqlCommand cmd = new MySqlCommand(strSQL, trans != null ? trans.Connection : MysqlClass.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD };
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            return cmd;
        }

        private static string ScalarToString(MySqlCommand cmd)
        {
            object obj = cmd.ExecuteScalar();
            if (obj == null || obj == DBNull.Value) return null;
            return obj.ToString();
        }

        /// <summary>
        /// The next free goods code (see sysFun.GetNewGoodsCode).
        /// </summary>
        public static string GetNewGoodsCode()
        {
            return sysFun.GetNewGoodsCode();
        }

        /// <summary>
        /// True when another goods of the owner already has this code. With blnIsEdit the goods
        /// strGoodsID itself (the one being edited) does not count.
        /// </summary>
        public static bool ExistGoodsCode(string strGoodsCode, bool blnIsEdit, string strGoodsID = null)
        {
            try
            {
                string strSQL = "select goods_id from goods where goods_code=@goods_code and owner_id=@owner_id";
                if (blnIsEdit) strSQL += " and goods_id<>@goods_id";
                MySqlCommand cmd = NewCommand(strSQL + " limit 0,1");
                cmd.Parameters.AddWithValue("@goods_code", strGoodsCode);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                return ScalarToString(cmd) != null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The id of the goods with this code; null when there is none.
        /// </summary>
        public static string GetGoodsID(string strGoodsCode, string strOwnerID)
        {
            try
            {
                MySqlCommand cmd = NewCommand("select goods_id from goods where goods_code=@goods_code and owner_id=@owner_id limit 0,1");
                cmd.Parameters["@owner_id"].Value = strOwnerID;
                cmd.Parameters.AddWithValue("@goods_code", strGoodsCode);
                return ScalarToString(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The code of the goods; null when there is none.
        /// </summary>
        public static string GetGoodsCode(string strGoodsID)
        {
            try
            {
                MySqlCommand cmd = NewCommand("select goods_code from goods where goods_id=@goods_id and owner_id=@owner_id");
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                return ScalarToString(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// "code name model spec" of the goods, for window titles and captions.
        /// </summary>
        public static string GetProductBaseInfo(string strGoodsID, bool blnNeedCloseCnn)
        {
            string strRet = null;
            try
            {
                if (blnNeedCloseCnn) MysqlClass.CloseCnn();
                MySqlCommand cmd = NewCommand("select goods_code,goods_name,model,spec from goods where goods_id=@goods_id and owner_id=@owner_id");
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        strRet = reader["goods_code"].ToString() + " " + reader["goods_name"].ToString();
                        if (reader["model"].ToString().Length > 0) strRet += " " + reader["model"].ToString();
                        if (reader["spec"].ToString().Length > 0) strRet += " " + reader["spec"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        /// <summary>
        /// "1 big unit = rate small units", the rate rounded to the conversion-rate decimals.
        /// </summary>
        public static string GetConversionRateDetail(string strBigUnitName, string strSmallUnitName, string strConversionRate)
        {
            try
            {
                if (strBigUnitName == null || strBigUnitName.Length <= 0 || !gFun.IsDecimal(strConversionRate)) return null;
                return "1" + strBigUnitName + "=" + gFun.MyRound(decimal.Parse(strConversionRate), gVar.SysPara.ConversationRateDP).ToString() + strSmallUnitName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The id of the owner's brand of this name; the brand is added when it does not exist.
        /// </summary>
        public static string GetBrandID(string strBrandName)
        {
            try
            {
                MySqlCommand cmd = NewCommand("select brand_id from brand where brand_name=@brand_name and owner_id=@owner_id limit 0,1");
                cmd.Parameters.AddWithValue("@brand_name", strBrandName);
                string strID = ScalarToString(cmd);
                if (strID != null) return strID;

                cmd = NewCommand("insert into brand(owner_id,brand_name) values(@owner_id,@brand_name)");
                cmd.Parameters.AddWithValue("@brand_name", strBrandName);
                if (cmd.ExecuteNonQuery() > 0)
                {
                    return cmd.LastInsertedId.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The id of the owner's root category (level 0).
        /// </summary>
        public static string GetRootCategoryID(string strOwnerID)
        {
            try
            {
                MySqlCommand cmd = NewCommand("select category_id from goods_category where owner_id=@owner_id and level=0 order by category_id limit 0,1");
                cmd.Parameters["@owner_id"].Value = strOwnerID;
                return ScalarToString(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// The category that goods without a category go to: the owner's root category (the
        /// schema has no separate system category "other").
        /// </summary>
        public static string GetOtherCategoryID(string strOwnerID)
        {
            return GetRootCategoryID(strOwnerID);
        }

        /// <summary>
        /// The category and all categories below it as an SQL list "(id1,id2,...)"; "" on error.
        /// </summary>
        public static string GetAllCategoryID(string strCategoryID, int intLevel)
        {
            try
            {
                List<string> lstAll = new List<string>();
                List<string> lstCur = new List<string>();
                lstAll.Add(int.Parse(strCategoryID).ToString());
                lstCur.Add(lstAll[0]);
                // one query per level below the category
                for (int intCurLevel = intLevel; intCurLevel < gConst.MAX_CATEGORY_LEVEL && lstCur.Count > 0; intCurLevel++)
                {
                    DataTable dt = new DataTable();
                    MySqlCommand cmd = NewCommand("select category_id from goods_category where owner_id=@owner_id and find_in_set(parent_category_id,@parent_ids)");
                    cmd.Parameters.AddWithValue("@parent_ids", string.Join(",", lstCur));
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(dt);
                    }
                    lstCur.Clear();
                    foreach (DataRow dr in dt.Rows)
                    {
                        string strID = dr["category_id"].ToString();
                        if (!lstAll.Contains(strID))
                        {
                            lstAll.Add(strID);
                            lstCur.Add(strID);
                        }
                    }
                }
                return "(" + string.Join(",", lstAll) + ")";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// "parent/.../name" of the category, from level 1 down to the category itself.
        /// </summary>
        public static string GetCategoryFullPath(string strCategoryID, string strCategoryName, int intLevel)
        {
            string strPath = strCategoryName;
            try
            {
                string strParentID = strCategoryID;
                for (int i = intLevel; i > 1; i--)
                {
                    MySqlCommand cmd = NewCommand("select p.category_id,p.category_name from goods_category c inner join goods_category p on p.category_id=c.parent_category_id"
                        + " where c.category_id=@category_id and c.owner_id=@owner_id");
                    cmd.Parameters.AddWithValue("@category_id", strParentID);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read()) break;
                        strParentID = reader["category_id"].ToString();
                        strPath = reader["category_name"].ToString() + "/" + strPath;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPath;
        }

        /// <summary>
        /// Fills the combo with the owner's categories of one level (value category_id, text
        /// category_name), with an empty first item when blnAddVoidItem.
        /// </summary>
        public static void cboLoadGoodsCategory(ComboBox cbo, int intLevel, bool blnAddVoidItem)
        {
            try
            {
                DataTable dt = new DataTable();
                MySqlCommand cmd = NewCommand("select category_id,category_name from goods_category where owner_id=@owner_id and level=@level order by category_name");
                cmd.Parameters.AddWithValue("@level", intLevel);
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
                if (blnAddVoidItem)
                {
                    dt.Rows.InsertAt(dt.NewRow(), 0);
                }
                cbo.DisplayMemberPath = "category_name";
                cbo.SelectedValuePath = "category_id";
                cbo.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the owner's categories into ds (table goods_category, relation rsParentChild from
        /// each category to its children) and shows them in the tree from the root (level 0) down.
        /// Each tree item's Header is the DataRowView of its category row.
        /// </summary>
        public static void LoadGoodsCategoryFromDB(TreeView trv, DataSet ds, bool blnNeedCloseCnn)
        {
            try
            {
                if (blnNeedCloseCnn) MysqlClass.CloseCnn();
                ds.Relations.Clear();
                ds.Tables.Clear();
                // goods_category has no system flag: no category is a system one (the root is
                // protected by its level 0)
                MySqlCommand cmd = NewCommand("select category_id,category_name,level,parent_category_id"
                    + ",concat(category_id,'-',level,'-0') as id_level_issys"
                    + " from goods_category where owner_id=@owner_id order by level,category_name");
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(ds, "goods_category");
                }
                DataTable dt = ds.Tables["goods_category"];
                ds.Relations.Add("rsParentChild", dt.Columns["category_id"], dt.Columns["parent_category_id"], false);

                HierarchicalDataTemplate template = new HierarchicalDataTemplate();
                template.ItemsSource = new Binding("rsParentChild");
                FrameworkElementFactory txt = new FrameworkElementFactory(typeof(TextBlock));
                txt.SetBinding(TextBlock.TextProperty, new Binding("category_name"));
                template.VisualTree = txt;
                trv.ItemTemplate = template;

                DataView dvRoot = new DataView(dt);
                dvRoot.RowFilter = "level=0";
                trv.ItemsSource = dvRoot;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
