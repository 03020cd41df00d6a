/*
 * Lets a user pick, preview and remove product pictures for one goods ID and writes the changes to
 * the goods_pic table. Each slot has one ImageForUpload entry in mcolImage, indexed from zero. The
 * XAML image controls for the slots are addressed by tags that start at 1, and the helper switches
 * map a tag to its control. ReceiveData must run after construction: it sets the goods ID and
 * fills mcolImage, which every slot handler indexes into. Picking or removing a picture only marks
 * a slot; btnSave_Click later reads each marked file, builds the blobs and updates that slot's
 * column pair inside one transaction.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// UploadPicsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class UploadPicsWindow : Window
    {
        /// <summary>
        /// Per-slot state. NeedToUpload means the slot changed since loading; a slot with
        /// NeedToUpload set and a null FilePath is cleared to NULL on save.
        /// </summary>
        public class ImageForUpload
        {
            public bool NeedToUpload { get; set; }
            public bool IsImageTaken { get; set; }//is there a pic already?
            public string FilePath { get; set; }//new pic path
            /// <summary>
            /// Both arrays are filled only during save, from FilePath. The small array comes from
            /// GetPicData with false and the big one with true. They are set to null for cleared
            /// slots, so the columns receive NULL.
            /// </summary>
            public byte[] arraySmallPic;//resized pic to save
            public byte[] arrayBigPic;
        }
        /// <summary>
        /// Entry i belongs to the controls tagged i+1 and to the columns small_pic/big_pic (i = 0)
        /// or small_picN/big_picN with N = i+1.
        /// </summary>
        ObservableCollection<ImageForUpload> mcolImage = new ObservableCollection<ImageForUpload>();        
        /// <summary>
        /// Set by ReceiveData; used as the key for every goods_pic query.
        /// </summary>
        string mstrGoodsID;
        /// <summary>
        /// Set by InitCtrls to MAX_ITEM_PICS in multi-picture mode, otherwise 1. It bounds how many
        /// slots LoadAllSmallPics creates and btnClear clears.
        /// </summary>
        int mintMaxPics;
        public UploadPicsWindow()
        {
            try
            {
                InitializeComponent();

                MyClass.MysqlClass.CloseCnn(false);

                // Must run before ReceiveData, because LoadAllSmallPics loops up to mintMaxPics,
                // which InitCtrls sets.
                InitCtrls();
                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mcolImage from the database with exactly mintMaxPics entries and shows the
        /// stored small pictures. Big blobs are not read, so both arrays stay null for pictures
        /// that already exist.
        /// </summary>
        void LoadAllSmallPics(string strGoodsID)
        {
            string strField;
            MySqlDataReader dr = null;
            try
            {
                mcolImage.Clear();

                // All sixteen small columns are selected, but the loop below reads only the first
                // mintMaxPics of them.
                MySqlCommand cmd = new MySqlCommand("select small_pic,small_pic2,small_pic3,small_pic4,small_pic5,small_pic6,small_pic7,small_pic8, small_pic9,small_pic10,small_pic11,small_pic12,small_pic13,small_pic14,small_pic15,small_pic16 from goods_pic  where goods_id=@goods_id", MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                dr = cmd.ExecuteReader();
                // Only the first row for the goods ID is read. With no row, every slot starts
                // empty.
                if (dr.Read())
                {
                    for(int i=1;i<=mintMaxPics;i++)
                    {
                        ImageForUpload ii = new ImageForUpload() { FilePath = null, NeedToUpload = false};
                        // Slot 1 uses the unsuffixed column; slot 3, for example, reads
                        // small_pic3.
                        if(i==1)
                        {
                            strField = "small_pic";
                        }
                        else
                        {
                            strField = "small_pic" + i;
                        }

                        Image imgRemove = GetRemoveImageFromTag(i);
                        // A NULL column means an empty slot: its preview control is left as it is
                        // and its remove icon is hidden.
                        if (!(dr[strField] is DBNull))
                        {
                            
                            ii.IsImageTaken = true;
                            MyClass.gFun.ShowPicFromByteArray(GetSmallImageFromTag(i), (byte[])dr[strField]);                          
                            imgRemove.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ii.IsImageTaken = false;
                            
                            imgRemove.Visibility = Visibility.Hidden;
                        }
                      
                        // Entries are added in slot order, so index i-1 always corresponds to tag
                        // i.
                        mcolImage.Add(ii);
                    }

                }
                else
                {
                    for (int i = 1; i <= mintMaxPics; i++)
                    {
                        ImageForUpload ii = new ImageForUpload() { FilePath = null, NeedToUpload = false, IsImageTaken = false};
                        mcolImage.Add(ii);

                        Image imgRemove = GetRemoveImageFromTag(i);
                        imgRemove.Visibility = Visibility.Hidden;
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed even after an error. The shared connection is used again by
                // later commands, and MySQL allows only one open reader per connection.
                if(dr!=null)
                {
                    dr.Close();
                    dr = null;
                }
            }

        }

        void InitCtrls()
        {
            try
            {
                int intWidth, intHeight;
                // Multi-picture mode shows every slot panel in a large window. Otherwise a single
                // slot is shown in a small window.
                if (MyClass.gVar.SysPara.EnabledMultiProductPic)
                {
                    mintMaxPics = MyClass.gConst.MAX_ITEM_PICS;
                    intWidth = 1070;
                    intHeight = 450;
                    
                }
                else
                {
                    mintMaxPics = 1;
                    intWidth = 500;
                    intHeight = 300;
                    // Panels 2 to 16 and the clear button are collapsed, so only slot 1 can be
                    // reached.
                    spPic2.Visibility = Visibility.Collapsed;
                    spPic3.Visibility = Visibility.Collapsed;
                    spPic4.Visibility = Visibility.Collapsed;
                    spPic5.Visibility = Visibility.Collapsed;
                    spPic6.Visibility = Visibility.Collapsed;
                    spPic7.Visibility = Visibility.Collapsed;
                    spPic8.Visibility = Visibility.Collapsed;
                    spPic9.Visibility = Visibility.Collapsed;
                    spPic10.Visibility = Visibility.Collapsed;
                    spPic11.Visibility = Visibility.Collapsed;
                    spPic12.Visibility = Visibility.Collapsed;
                    spPic13.Visibility = Visibility.Collapsed;
                    spPic14.Visibility = Visibility.Collapsed;
                    spPic15.Visibility = Visibility.Collapsed;
                    spPic16.Visibility = Visibility.Collapsed;
                    
                    btnClear.Visibility = Visibility.Collapsed;
                }

                this.Width = intWidth;
                this.Height = intHeight;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Permission()
        {
            try
            {
                // The save button is shown when any of the admin, goods-add or goods-edit flags
                // equals 1.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.GoodsAdd == 1 || MyClass.gVar.gUser.GoodsEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Makes sure a goods_pic row exists, then writes every marked slot in one transaction. The
        /// finally block commits or rolls back depending on whether the loop reached its end.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int i;
            System.Drawing.Image img=null;
            bool blHaveChanged = false;
            bool InProcessing = false;
            bool Processed = false;
            string strSQL, strField ,strBigField;
            MySqlTransaction trans = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                // The row check and the insert run outside the transaction. The insert creates a
                // row holding only goods_id and owner_id, so the UPDATEs below have a row to
                // change.
                strSQL = "select goods_id from goods_pic where goods_id=" + mstrGoodsID;
                if (!MyClass.MysqlClass.ExistedData(strSQL, false))
                {
                    strSQL = "insert into goods_pic(goods_id,owner_id) values(" + mstrGoodsID + "," + MyClass.gVar.gstrOwnerID + ")";
                    // A negative result stops here, before any transaction starts, so there is
                    // nothing to commit or roll back.
                    if (MyClass.MysqlClass.ExecuteSQL(strSQL, null, false) < 0)
                    {
                        return;
                    }
                }

                trans = MyClass.MysqlClass.Connection.BeginTransaction();
                // Tells the finally block that trans exists and must be ended.
                InProcessing = true;

                // Only slots marked NeedToUpload produce an UPDATE. Each UPDATE sets one small/big
                // column pair.
                for (i = 0; i < mcolImage.Count; i++)
                {
                    if (mcolImage[i].NeedToUpload)
                    {
                        if (!blHaveChanged)
                        {
                            blHaveChanged = true;
                        }

                        MySqlCommand cmd = new MySqlCommand();
                        cmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                        cmd.Connection = MyClass.MysqlClass.Connection;
                        cmd.Transaction = trans;
                        strSQL = "update goods_pic set ";

                        // A null path means the slot was cleared by RemovePic, so both columns are
                        // set to NULL.
                        if (mcolImage[i].FilePath==null)
                        {
                            mcolImage[i].arrayBigPic = null;
                            mcolImage[i].arraySmallPic = null;
                        }
                        else
                        {
                            // The file is read again from disk at save time. The same image yields
                            // the big blob (true) and the small one (false). It is disposed at
                            // once; if an exception is thrown first, the finally block disposes
                            // it.
                            img = System.Drawing.Image.FromFile(mcolImage[i].FilePath);                           
                            mcolImage[i].arrayBigPic=MyClass.gFun.GetPicData(img, mcolImage[i].FilePath, true);
                            mcolImage[i].arraySmallPic = MyClass.gFun.GetPicData(img, mcolImage[i].FilePath, false);
                            img.Dispose();
                            img = null;
                        }

                        // Example: i = 0 gives small_pic/big_pic; i = 4 gives small_pic5/big_pic5.
                        if((i+1)==1)
                        {
                            strField = "small_pic";
                            strBigField = "big_pic";
                        }
                        else
                        {
                            strField = "small_pic" + (i + 1);
                            strBigField = "big_pic" + (i + 1);
                        }
                        strSQL += strField + "=@" + strField + ","+ strBigField + "=@" + strBigField;
                        // Indexes 0 and 1 below refer to these two parameters because they are the
                        // first ones added to a new command.
                        cmd.Parameters.Add("@" + strField, MySql.Data.MySqlClient.MySqlDbType.Blob);
                        cmd.Parameters.Add("@" + strBigField, MySql.Data.MySqlClient.MySqlDbType.Blob);
                        cmd.Parameters[0].Value = mcolImage[i].arraySmallPic;
                        cmd.Parameters[1].Value = mcolImage[i].arrayBigPic;
                        cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                        strSQL += " where goods_id=@goods_id";        
                        cmd.CommandText = strSQL;
                        // Returning here leaves Processed false, so the finally block rolls back
                        // every UPDATE made so far.
                        if(cmd.ExecuteNonQuery()<0)
                        {
                            return;
                        }

                    }

                }

                // Reached only after every marked slot was written. Any early return or exception
                // leaves Processed false and causes a rollback.
                Processed = true;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }

                if(InProcessing)
                {    
                    if(Processed)
                    {
                        trans.Commit();           
                        // After a commit, these flags tell other screens to reload pictures and
                        // goods lists.
                        MyClass.gVar.NeedRefreshPic = true;
                        MyClass.gVar.NeedRefreshGoods_Goods = true;
                        MyClass.gVar.NeedRefreshGoods_SelectGoods = true;
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        trans.Rollback();
                    }              
                }

                // Shown whenever no slot was marked, including when the method returned before the
                // loop.
                if(!blHaveChanged )
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11052"));
                }

                // The cursor and button are restored whatever the outcome.
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
            }

        }

        /// <summary>
        /// Call after construction. Non-empty goods info text is shown as given; otherwise it is
        /// looked up by goods ID. Then the slots are loaded.
        /// </summary>
        public void ReceiveData(string strGoodsID, string strGoodsInfo)
        {
            try
            {
                mstrGoodsID = strGoodsID;
                if (strGoodsInfo != null && strGoodsInfo.Length > 0)
                {
                    txtGoodsInfo.Text = strGoodsInfo;
                }
                else
                {
                    txtGoodsInfo.Text = MyClass.GoodsClass.GetProductBaseInfo(strGoodsID, false);
                }

                LoadAllSmallPics(strGoodsID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        void Remove(int intSN)
        {
          
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSN = (sender as Image).Tag.ToString();
                if (strSN == null)
                    return;

                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10694") + "\n" +  MyClass.gFun.ReadTextFromLanguage("30089") + strSN, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Remove(int.Parse(strSN));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scans from the clicked slot forward for the first slot not taken and returns its small
        /// image control, or null if none is free. Example: clicking tag 3 with slots 3 and 4 taken
        /// returns imgSmallPic5. Slots before the clicked one are never used.
        /// </summary>
        Image GetAvailableImage(int intCurTag)
        {
            int i;
            Image img = null;
            try
            {
                for(i=intCurTag-1;i< mcolImage.Count;i++)
                {
                    if(!mcolImage[i].IsImageTaken)
                    {
                        switch(i+1)
                        {
                            case 1: img = imgSmallPic1;break;
                            case 2: img = imgSmallPic2; break;
                            case 3: img = imgSmallPic3; break;
                            case 4: img = imgSmallPic4; break;
                            case 5: img = imgSmallPic5; break;
                            case 6: img = imgSmallPic6; break;
                            case 7:  img = imgSmallPic7;break;
                            case 8: img = imgSmallPic8; break;
                            case 9: img = imgSmallPic9; break;
                            case 10: img = imgSmallPic10; break;
                            case 11: img = imgSmallPic11; break;
                            case 12: img = imgSmallPic12; break;
                            case 13: img = imgSmallPic13; break;
                            case 14: img = imgSmallPic14; break;
                            case 15: img = imgSmallPic15; break;
                            case 16: img = imgSmallPic16; break;
                        }

                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return img;
        }

        /// <summary>
        /// Maps a tag from 1 to 16 to its preview control. Any other value returns null.
        /// </summary>
        Image GetSmallImageFromTag(int intTag)
        {
            Image img = null;
            try
            {


                switch (intTag)
                {
                    case 1: img = imgSmallPic1; break;
                    case 2: img = imgSmallPic2; break;
                    case 3: img = imgSmallPic3; break;
                    case 4: img = imgSmallPic4; break;
                    case 5: img = imgSmallPic5; break;
                    case 6: img = imgSmallPic6; break;
                    case 7: img = imgSmallPic7; break;
                    case 8: img = imgSmallPic8; break;
                    case 9: img = imgSmallPic9; break;
                    case 10: img = imgSmallPic10; break;
                    case 11: img = imgSmallPic11; break;
                    case 12: img = imgSmallPic12; break;
                    case 13: img = imgSmallPic13; break;
                    case 14: img = imgSmallPic14; break;
                    case 15: img = imgSmallPic15; break;
                    case 16: img = imgSmallPic16; break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return img;
        }

        /// <summary>
        /// Same mapping as GetSmallImageFromTag, but for the remove icons.
        /// </summary>
        Image GetRemoveImageFromTag(int intTag)
        {
            Image img = null;
            try
            {


                switch (intTag)
                {
                    case 1: img = imgRemovePic1; break;
                    case 2: img = imgRemovePic2; break;
                    case 3: img = imgRemovePic3; break;
                    case 4: img = imgRemovePic4; break;
                    case 5: img = imgRemovePic5; break;
                    case 6: img = imgRemovePic6; break;
                    case 7: img = imgRemovePic7; break;
                    case 8: img = imgRemovePic8; break;
                    case 9: img = imgRemovePic9; break;
                    case 10: img = imgRemovePic10; break;
                    case 11: img = imgRemovePic11; break;
                    case 12: img = imgRemovePic12; break;
                    case 13: img = imgRemovePic13; break;
                    case 14: img = imgRemovePic14; break;
                    case 15: img = imgRemovePic15; break;
                    case 16: img = imgRemovePic16; break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return img;
        }

        /// <summary>
        /// Several selected files fill successive free slots, starting at the clicked one. When no
        /// free slot remains, the loop stops and the remaining files are ignored.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intTag = int.Parse((sender as Image).Tag.ToString()), intArrayIndex,intSelectedPicCount;
                int i;
                int intScreenWidth = (int)SystemParameters.PrimaryScreenWidth;
                int intScreenHeight = (int)SystemParameters.PrimaryScreenHeight;
                Image img;
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Multiselect = true;
                dlg.Filter =MyClass.gFun.ReadTextFromLanguage("10007") + "|*.jpg;*.jpeg;*.png";
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    string[] strFilenames = dlg.FileNames;
                    intSelectedPicCount = strFilenames.Length;
                    // In single-picture mode only the first selected file is used.
                    if(!MyClass.gVar.SysPara.EnabledMultiProductPic)
                    {
                        intSelectedPicCount = 1;
                    }
                    for (i = 0; i < intSelectedPicCount; i++)
                    {
                        BitmapImage logo = new BitmapImage();
                        logo.BeginInit();
                        logo.UriSource = new Uri(strFilenames[i]);
                        // Decoding at width 100 keeps the preview small. The data saved later is
                        // read from the file itself.
                        logo.DecodePixelWidth = 100;    //小圖時，設寬度 100個像素點              
                        logo.EndInit();

                        if (!MyClass.gVar.SysPara.EnabledMultiProductPic)
                        {
                            // Single-picture mode frees slot 1 first, so a new pick replaces the
                            // existing picture instead of finding no free slot.
                            mcolImage[i].IsImageTaken = false;
                        }
                        img = GetAvailableImage(intTag);

                        if (img == null)
                            break;

                        img.Source = logo;

                        // The tag of the returned control identifies which slot to mark. A slot
                        // becomes taken only after its control is found.
                        intArrayIndex = int.Parse(img.Tag.ToString()) - 1;
                        mcolImage[intArrayIndex].IsImageTaken = true;
                        mcolImage[intArrayIndex].FilePath = strFilenames[i];
                        mcolImage[intArrayIndex].NeedToUpload = true;

                        GetRemoveImageFromTag(int.Parse(img.Tag.ToString())).Visibility = Visibility.Visible;


                    }

                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Resets the preview to the AddPic resource and marks the slot for upload with a null
        /// path, so the next save writes NULL to both of its columns.
        /// </summary>
        void RemovePic(int intTag)
        {
            try
            {
                GetSmallImageFromTag(intTag).Source = (ImageSource)this.Resources["AddPic"];
                mcolImage[intTag - 1].NeedToUpload = true;
                mcolImage[intTag - 1].FilePath = null;
                mcolImage[intTag - 1].IsImageTaken = false;

                GetRemoveImageFromTag(intTag).Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgRemovePic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intTag = int.Parse((sender as Image).Tag.ToString());

                RemovePic(intTag);
               
               
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// After confirmation, every slot up to mintMaxPics is marked as cleared. Nothing is
        /// written until Save is pressed.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11053"),"",MessageBoxButton.YesNo)==MessageBoxResult.Yes)
                {
                    for (int i=1;i<= mintMaxPics;i++)
                    {
                        RemovePic(i);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
