/*
 * Edits the free-text detail of one goods item and saves it to goods_detail. The caller passes the
 * goods id, a descriptive text and the current detail through ReceiveData. Saving checks whether a
 * goods_detail row exists for that id, then updates or inserts it with parameterised commands on
 * the shared connection. On success it sets the ShowBigPicMultiPics detail-refresh flag.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsDetailEditWindow.xaml 的互動邏輯
    /// </summary>
    public partial class GoodsDetailEditWindow : System.Windows.Window
    {
        /// <summary>
        /// Key for the save. Must be set by ReceiveData before Save is clicked.
        /// </summary>
        private string mstrGoodsID;
        public GoodsDetailEditWindow()
        {
            try
            {
                InitializeComponent();
                // Sizes the window to the primary screen height minus 100 device-independent
                // pixels.
                this.Height = SystemParameters.PrimaryScreenHeight - 100;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void ReceiveData(string strGoodsID,string strGoodsInfo,string strDetail)
        {
            try
            {
                mstrGoodsID = strGoodsID;
                txtGoodsInfo.Text = strGoodsInfo;
                txtDetail.Text = strDetail;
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strSQL;
                // The detail is trimmed before it is stored, so leading and trailing blanks are
                // not kept.
                string strDetail = txtDetail.Text.Trim();

                bool blnExisted;
                strSQL = "select goods_id  from goods_detail where goods_id=@goods_id";
                using (MySqlCommand cmdExist = new MySqlCommand(strSQL, MysqlClass.Connection))
                {
                    cmdExist.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                    // ExecuteScalar returns null when no row matches, so any returned row means an
                    // update rather than an insert.
                    blnExisted = cmdExist.ExecuteScalar() != null;
                }
                if (blnExisted)
                {
                    strSQL = "update goods_detail set detail=@detail" +
                        " where goods_id=@goods_id";
                }
                else
                {
                    strSQL = "insert into goods_detail(goods_id,owner_id"
                        + ",detail) values(@goods_id,@owner_id,@detail)";
                }
                int intAffectedRec;
                using (MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection))
                {
                    cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                    // @owner_id is added for both statements but is referenced only by the insert.
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@detail", strDetail);
                    intAffectedRec = cmd.ExecuteNonQuery();
                }
                // MySQL can report 0 affected rows when an update writes an unchanged value. The
                // >= 0 test still counts that as a successful save.
                if(intAffectedRec>=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    ShowBigPicMultiPics.SetFlagRefreshDetail(true);
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
