/*
 * Reads the big_pic column for one goods_id, sets the window title to the item's base info, and
 * shows the image when one exists. The reader and the connection are both released in finally, the
 * reader first.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Windows;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Shows the big picture (goods_pic.big_pic) of one goods item; the single-picture
    /// counterpart of ShowBigPicMultiPics.
    /// </summary>
    public partial class ShowBigPic : Window
    {
        public ShowBigPic()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing beyond ReceiveData.
        /// </summary>
        public void PassParameters(string strGoodsID)
        {
            ReceiveData(strGoodsID);
        }

        public void ReceiveData(string strGoodsID)
        {
            MySqlDataReader rd = null;
            try
            {
                this.Title = GoodsClass.GetProductBaseInfo(strGoodsID, false);

                MysqlClass.CloseCnn();
                MySqlCommand comm = new MySqlCommand("select big_pic from goods_pic where goods_id=@goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@goods_id", strGoodsID);
                rd = comm.ExecuteReader();
                // Only the first matching row is used; with no row or a NULL picture, imgBigPic is
                // left as it was.
                if (rd.Read() && !(rd["big_pic"] is DBNull))
                {
                    gFun.ShowPicFromByteArray(this.imgBigPic, (byte[])rd["big_pic"]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before CloseCnn, and only when the query got far enough to
                // open it.
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
                MysqlClass.CloseCnn();
            }
        }
    }
}
