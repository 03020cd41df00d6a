/*
 * Shows one goods item's pictures in a window: up to sixteen thumbnails read in one query from
 * goods_pic, a large picture read column by column on demand, and the item's detail text from
 * goods_detail. ReceiveData is the entry point after construction; it stores the goods id, which
 * ShowBigPic reads later, then calls LoadAllPics and ShowProductDetail. LoadAllPics records the
 * lowest, highest and current thumbnail tags in instance fields. The arrows, border clicks and
 * ShowCurPic move the current tag between those bounds, and ShowBigPic fetches the matching big
 * picture and caches its bytes in mcolBigPic, so a picture that was found is not read again until
 * InitColBigPic clears the cache. Edit buttons appear only for users with the admin or goods-edit
 * flag, and both edit dialogs signal a reload through flags that are cleared before each dialog
 * opens.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// ShowBigPicMultiPics.xaml 的交互逻辑
    /// </summary>
    public partial class ShowBigPicMultiPics : Window
    {
        /// <summary>
        /// Goods id from ReceiveData; ShowBigPic uses this field, not an argument, as its query
        /// parameter, so it must be set before any big picture is fetched.
        /// </summary>
        private string mstrGoodsID;
        /// <summary>
        /// Text from GoodsClass.GetProductBaseInfo, used as the window title and in txtGoodsInfo,
        /// and passed on to both edit dialogs.
        /// </summary>
        private string mstrGoodsInfo;
        /// <summary>
        /// Static, so one value is shared by every open instance; it is changed only through
        /// SetFlagRefreshPics.
        /// </summary>
        private static bool mblnNeedRefreshPics = false;
        /// <summary>
        /// Static and shared by every instance; btnEditProductDetail_Click clears it before opening
        /// the detail dialog and reloads the detail text only if it is true once the dialog closes,
        /// and SetFlagRefreshDetail is the public way to set it.
        /// </summary>
        private static bool mblnNeedRefreshDetail = false;
        /// <summary>
        /// One-based tag of the selected slot, with 0 meaning nothing selected. Tag 1 pairs big_pic
        /// with small_pic, and tag N pairs big_picN with small_picN.
        /// </summary>
        private int mintCurTag;
        /// <summary>
        /// Highest tag whose thumbnail column is not null, set by LoadAllPics; forward navigation
        /// stops here.
        /// </summary>
        private int mintMaxTag;
        /// <summary>
        /// Lowest tag with a thumbnail; LoadAllPics resets it to 0 and then sets it from the first
        /// non-null column, so 0 after loading means no thumbnails.
        /// </summary>
        private int mintMinTag;

        /// <summary>
        /// Stores bytes at the zero-based index intIndex, which callers pass as tag minus one; an
        /// index outside the collection throws, and the catch turns that into a message box.
        /// </summary>
        private void UpdateColBigPic(byte[] arrayBigPic, int intIndex)
        {
            try
            {
                mcolBigPic[intIndex].arrayBigPic = arrayBigPic;
                mcolBigPic[intIndex].IsLoaded = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the cache with gConst.MAX_ITEM_PICS empty entries whose id runs from 1 upward.
        /// ShowBigPic indexes it by tag minus one, so it must be filled before any picture is
        /// shown; clearing first keeps the count fixed when it is called again after an upload.
        /// </summary>
        private void InitColBigPic()
        {
            try
            {
                mcolBigPic.Clear();
                for (int i = 1; i <= gConst.MAX_ITEM_PICS; i++)
                {
                    BigPicClass oBigPic = new BigPicClass();
                    oBigPic.id = i;
                    oBigPic.IsLoaded = false;
                    mcolBigPic.Add(oBigPic);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Big picture cache: the entry at index tag minus one holds that tag's bytes once they
        /// have been read. It is set to null when the window closes.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BigPicClass> mcolBigPic
            = new System.Collections.ObjectModel.ObservableCollection<BigPicClass>();
        /// <summary>
        /// One cache slot; IsLoaded turns true only when arrayBigPic has been filled from a
        /// non-null database value.
        /// </summary>
        public class BigPicClass
        {
            public int id;
            public bool IsLoaded;
            public byte[] arrayBigPic;
        }

        public ShowBigPicMultiPics()
        {
            try
            {
                this.InitializeComponent();
                // Window height is the primary screen height less 100 device-independent pixels.
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight - 100;
                // The cache is filled here so it already has all its entries when ReceiveData
                // triggers the first picture load.
                this.InitColBigPic();
                this.Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the upload and detail edit buttons when gVar.gUser has IsAdmin or GoodsEdit equal
        /// to 1; any other value collapses them, so they take no layout space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    this.btnUploadPic.Visibility = Visibility.Visible;
                    this.btnEditProductDetail.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnUploadPic.Visibility = Visibility.Collapsed;
                    this.btnEditProductDetail.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SetFlagRefreshPics(bool blnNeedRefresh)
        {
            mblnNeedRefreshPics = blnNeedRefresh;
        }

        public static void SetFlagRefreshDetail(bool blnNeedRefresh)
        {
            mblnNeedRefreshDetail = blnNeedRefresh;
        }

        public void ReceiveData(string strGoodsID)
        {
            try
            {
                // Assigned first because LoadAllPics can reach ShowBigPic through ShowCurPic, and
                // that query reads mstrGoodsID rather than the argument.
                this.mstrGoodsID = strGoodsID;
                this.mstrGoodsInfo = GoodsClass.GetProductBaseInfo(strGoodsID, false);
                this.Title = this.mstrGoodsInfo;
                this.txtGoodsInfo.Text = mstrGoodsInfo;

                this.LoadAllPics(strGoodsID);
                this.ShowProductDetail(strGoodsID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowProductDetail(string strGoodsID)
        {
            try
            {
                // The goods id is escaped with MySqlHelper.EscapeString before being joined into
                // the SQL text; the text box gets whatever GetOneFieldValue returns for the detail
                // column.
                string strSQL = "select detail from goods_detail where goods_id='" + MySqlHelper.EscapeString(strGoodsID) + "'";
                this.txtProductDetail.Text = MysqlClass.GetOneFieldValue(strSQL, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scans upward from intCurTag to mintMaxTag and returns the first thumbnail control that
        /// has a Source. Example: thumbnails at tags 1, 3 and 5 with intCurTag 2: tag 2 has no
        /// Source, tag 3 does, so imgSmallPic3 is returned. If intCurTag is above mintMaxTag the
        /// loop does not run and null is returned.
        /// </summary>
        private Image GetNextAvailableSmallImage(int intCurTag)
        {
            Image img = null;
            try
            {
                for (int i = intCurTag; i <= mintMaxTag; i++)
                {
                    switch (i)
                    {
                        case 1:
                            img = imgSmallPic1;
                            break;
                        case 2:
                            img = imgSmallPic2;
                            break;
                        case 3:
                            img = imgSmallPic3;
                            break;
                        case 4:
                            img = imgSmallPic4;
                            break;
                        case 5:
                            img = imgSmallPic5;
                            break;
                        case 6:
                            img = imgSmallPic6;
                            break;
                        case 7:
                            img = imgSmallPic7;
                            break;
                        case 8:
                            img = imgSmallPic8;
                            break;
                        case 9:
                            img = imgSmallPic9;
                            break;
                        case 10:
                            img = imgSmallPic10;
                            break;
                        case 11:
                            img = imgSmallPic11;
                            break;
                        case 12:
                            img = imgSmallPic12;
                            break;
                        case 13:
                            img = imgSmallPic13;
                            break;
                        case 14:
                            img = imgSmallPic14;
                            break;
                        case 15:
                            img = imgSmallPic15;
                            break;
                        case 16:
                            img = imgSmallPic16;
                            break;
                    }
                    // When the loop ends without a break, img still holds the last control it
                    // mapped, so it is checked again after the loop.
                    if (img != null)
                    {
                        if (img.Source != null)
                        {
                            break;
                        }
                    }
                }
                // The search ran out without finding a Source, so the last control checked is
                // empty and null is returned instead.
                if (img != null)
                {
                    if (img.Source == null)
                    {
                        img = null;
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
        /// Mirror of GetNextAvailableSmallImage, scanning downward to mintMinTag. Example:
        /// thumbnails at tags 2 and 5 with intCurTag 4: tags 4 and 3 are empty, tag 2 has a Source,
        /// so imgSmallPic2 is returned. When mintMinTag is 0, i reaches 0, which matches no case
        /// and leaves img as the tag 1 control for the final check.
        /// </summary>
        private Image GetPrevAvailableSmallImage(int intCurTag)
        {
            Image img = null;
            try
            {
                for (int i = intCurTag; i >= mintMinTag; i--)
                {
                    switch (i)
                    {
                        case 1:
                            img = imgSmallPic1;
                            break;
                        case 2:
                            img = imgSmallPic2;
                            break;
                        case 3:
                            img = imgSmallPic3;
                            break;
                        case 4:
                            img = imgSmallPic4;
                            break;
                        case 5:
                            img = imgSmallPic5;
                            break;
                        case 6:
                            img = imgSmallPic6;
                            break;
                        case 7:
                            img = imgSmallPic7;
                            break;
                        case 8:
                            img = imgSmallPic8;
                            break;
                        case 9:
                            img = imgSmallPic9;
                            break;
                        case 10:
                            img = imgSmallPic10;
                            break;
                        case 11:
                            img = imgSmallPic11;
                            break;
                        case 12:
                            img = imgSmallPic12;
                            break;
                        case 13:
                            img = imgSmallPic13;
                            break;
                        case 14:
                            img = imgSmallPic14;
                            break;
                        case 15:
                            img = imgSmallPic15;
                            break;
                        case 16:
                            img = imgSmallPic16;
                            break;
                    }
                    if (img != null)
                    {
                        if (img.Source != null)
                        {
                            break;
                        }
                    }
                }
                if (img != null)
                {
                    if (img.Source == null)
                    {
                        img = null;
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
        /// Reads all sixteen thumbnail columns and big_pic for one goods id as a single row, fills
        /// the thumbnails and their borders, records the lowest and highest filled tags, and picks
        /// the picture shown first.
        /// </summary>
        private void LoadAllPics(string strGoodsID)
        {
            string strDBFieldName;
            MySqlDataReader objMySqlDataReader = null;
            int i;
            int intCount = 0;
            Image objImage = null;
            Border bd = null;
            try
            {
                // Reset so the first non-null thumbnail column found below becomes the lowest tag.
                this.mintMinTag = 0;
                MySqlCommand objCommand = new MySqlCommand(@"select small_pic,small_pic2,small_pic3,
small_pic4,small_pic5,small_pic6,
small_pic7,small_pic8,
small_pic9,small_pic10,
small_pic11,small_pic12,small_pic13,
small_pic14,small_pic15,small_pic16,big_pic
from goods_pic where goods_id=@goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                objCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                objMySqlDataReader = objCommand.ExecuteReader();
                // With no row, no thumbnail is touched and intCount stays 0, so all borders are
                // hidden further down.
                if (objMySqlDataReader.Read())
                {
                    // big_pic belongs to tag 1. When present it is shown at once, cached at index
                    // 0 so ShowBigPic does not query it again, and border 1 is highlighted even if
                    // small_pic itself is empty.
                    if (objMySqlDataReader["big_pic"] is System.DBNull)
                    {
                        this.imgBigPic.Source = null;
                        this.mintCurTag = 0;
                    }
                    else
                    {
                        this.mintCurTag = 1;
                        gFun.ShowPicFromByteArray(this.imgBigPic, (byte[])objMySqlDataReader["big_pic"]);
                        this.UpdateColBigPic((byte[])objMySqlDataReader["big_pic"], 0);
                        ChangeBorderBrush(mintCurTag);
                    }
                    // Tag 1 uses the column small_pic with no suffix; tag N uses small_picN.
                    for (i = 1; i <= gConst.MAX_ITEM_PICS; i++)
                    {
                        switch (i)
                        {
                            case 1:
                                strDBFieldName = "small_pic";
                                break;
                            default:
                                strDBFieldName = "small_pic" + i.ToString();
                                break;
                        }
                        switch (i)
                        {
                            case 1:
                                objImage = this.imgSmallPic1;
                                bd = this.bd1;
                                break;
                            case 2:
                                objImage = this.imgSmallPic2;
                                bd = this.bd2;
                                break;
                            case 3:
                                objImage = this.imgSmallPic3;
                                bd = this.bd3;
                                break;
                            case 4:
                                objImage = this.imgSmallPic4;
                                bd = this.bd4;
                                break;
                            case 5:
                                objImage = this.imgSmallPic5;
                                bd = this.bd5;
                                break;
                            case 6:
                                objImage = this.imgSmallPic6;
                                bd = this.bd6;
                                break;
                            case 7:
                                objImage = this.imgSmallPic7;
                                bd = this.bd7;
                                break;
                            case 8:
                                objImage = this.imgSmallPic8;
                                bd = this.bd8;
                                break;
                            case 9:
                                objImage = this.imgSmallPic9;
                                bd = this.bd9;
                                break;
                            case 10:
                                objImage = this.imgSmallPic10;
                                bd = this.bd10;
                                break;
                            case 11:
                                objImage = this.imgSmallPic11;
                                bd = this.bd11;
                                break;
                            case 12:
                                objImage = this.imgSmallPic12;
                                bd = this.bd12;
                                break;
                            case 13:
                                objImage = this.imgSmallPic13;
                                bd = this.bd13;
                                break;
                            case 14:
                                objImage = this.imgSmallPic14;
                                bd = this.bd14;
                                break;
                            case 15:
                                objImage = this.imgSmallPic15;
                                bd = this.bd15;
                                break;
                            case 16:
                                objImage = this.imgSmallPic16;
                                bd = this.bd16;
                                break;
                            // A tag above 16 leaves the method here, skipping every later step;
                            // the finally block still closes the reader.
                            default:
                                return;
                        }
                        // An empty column hides its border with Hidden rather than Collapsed, so
                        // the slot keeps its place in the layout.
                        if (objMySqlDataReader[strDBFieldName] is System.DBNull)
                        {
                            objImage.Source = null;
                            bd.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            // Counts filled columns; the first one sets mintMinTag and each later
                            // one overwrites mintMaxTag, so it ends at the highest filled tag.
                            intCount++;
                            if (this.mintMinTag == 0)
                                this.mintMinTag = i;
                            this.mintMaxTag = i;
                            bd.Visibility = Visibility.Visible;
                            gFun.ShowPicFromByteArray(objImage, (byte[])objMySqlDataReader[strDBFieldName]);
                        }
                    }
                }
                // Closed here, before ShowCurPic, because ShowBigPic runs another command on the
                // same MysqlClass.Connection and MySql.Data allows only one open reader per
                // connection.
                if (objMySqlDataReader != null)
                {
                    if (!objMySqlDataReader.IsClosed)
                    {
                        objMySqlDataReader.Close();
                    }
                    objMySqlDataReader = null;
                }
                // With no big_pic or no row, selection falls back to the lowest thumbnail tag.
                // Example: big_pic null and thumbnails at tags 3 and 7: mintCurTag becomes 3,
                // ShowCurPic(3, true) finds imgSmallPic3, and ShowBigPic(3) reads big_pic3. With
                // no thumbnails mintMinTag is 0 and nothing is shown.
                if (this.mintCurTag == 0)
                {
                    this.mintCurTag = this.mintMinTag;
                    if (this.mintCurTag > 0)
                    {
                        this.ShowCurPic(this.mintCurTag, true);
                    }
                }
                // Also covers the case where no row was read and the loop above never ran.
                if (intCount == 0)
                {
                    this.bd1.Visibility = Visibility.Hidden;
                    this.bd2.Visibility = Visibility.Hidden;
                    this.bd3.Visibility = Visibility.Hidden;
                    this.bd4.Visibility = Visibility.Hidden;
                    this.bd5.Visibility = Visibility.Hidden;
                    this.bd6.Visibility = Visibility.Hidden;
                    this.bd7.Visibility = Visibility.Hidden;
                    this.bd8.Visibility = Visibility.Hidden;
                    this.bd9.Visibility = Visibility.Hidden;
                    this.bd10.Visibility = Visibility.Hidden;
                    this.bd11.Visibility = Visibility.Hidden;
                    this.bd12.Visibility = Visibility.Hidden;
                    this.bd13.Visibility = Visibility.Hidden;
                    this.bd14.Visibility = Visibility.Hidden;
                    this.bd15.Visibility = Visibility.Hidden;
                    this.bd16.Visibility = Visibility.Hidden;
                }
                // spPicOP is hidden when there are zero or one thumbnails and shown for two or
                // more.
                if (intCount <= 1)
                {
                    this.spPicOP.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.spPicOP.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader can still be open here only if an exception left the try block before
                // the earlier close.
                if (objMySqlDataReader != null)
                {
                    if (!objMySqlDataReader.IsClosed)
                    {
                        objMySqlDataReader.Close();
                    }
                    objMySqlDataReader = null;
                }
            }
        }

        private void btnEditProductDetail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared before the modal dialog; ShowDialog blocks until it closes, so the check
                // afterwards sees only a SetFlagRefreshDetail(true) made while the dialog was
                // open. The dialog receives the detail text currently on screen.
                ShowBigPicMultiPics.mblnNeedRefreshDetail = false;
                GoodsDetailEditWindow win = new GoodsDetailEditWindow();
                win.ReceiveData(this.mstrGoodsID, this.mstrGoodsInfo, this.txtProductDetail.Text);
                win.ShowDialog();
                if (mblnNeedRefreshDetail == true)
                {
                    this.ShowProductDetail(mstrGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgSmallPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Highlights one border: the slot for intTag gets a blue 2-pixel border, every other slot
        /// from 1 to gConst.MAX_ITEM_PICS a gray 1-pixel border. The colors come from
        /// System.Drawing named colors converted channel by channel into WPF brushes; a tag of 0
        /// leaves every border gray.
        /// </summary>
        private void ChangeBorderBrush(int intTag)
        {
            try
            {
                System.Drawing.Color co = System.Drawing.Color.Gray;
                System.Windows.Media.Brush brushDefaultBK = new SolidColorBrush(System.Windows.Media.Color.FromArgb(co.A, co.R, co.G, co.B));
                co = System.Drawing.Color.Blue;
                System.Windows.Media.Brush brushSelected = new SolidColorBrush(System.Windows.Media.Color.FromArgb(co.A, co.R, co.G, co.B));
                for (int i = 1; i <= gConst.MAX_ITEM_PICS; i++)
                {
                    if (i == intTag)
                    {
                        GetBolder(i).BorderBrush = brushSelected;
                        GetBolder(i).BorderThickness = new Thickness(2);
                    }
                    else
                    {
                        GetBolder(i).BorderBrush = brushDefaultBK;
                        GetBolder(i).BorderThickness = new Thickness(1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Maps tags 1 to 16 onto bd1 to bd16; any other tag yields null.
        /// </summary>
        private Border GetBolder(int intTag)
        {
            Border bd = null;
            try
            {
                switch (intTag)
                {
                    case 1:
                        bd = bd1;
                        break;
                    case 2:
                        bd = bd2;
                        break;
                    case 3:
                        bd = bd3;
                        break;
                    case 4:
                        bd = bd4;
                        break;
                    case 5:
                        bd = bd5;
                        break;
                    case 6:
                        bd = bd6;
                        break;
                    case 7:
                        bd = bd7;
                        break;
                    case 8:
                        bd = bd8;
                        break;
                    case 9:
                        bd = bd9;
                        break;
                    case 10:
                        bd = bd10;
                        break;
                    case 11:
                        bd = bd11;
                        break;
                    case 12:
                        bd = bd12;
                        break;
                    case 13:
                        bd = bd13;
                        break;
                    case 14:
                        bd = bd14;
                        break;
                    case 15:
                        bd = bd15;
                        break;
                    case 16:
                        bd = bd16;
                        break;
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return bd;
        }

        private void bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Border's Tag must hold its slot number as text; a null or non-numeric Tag
                // throws and is reported. Borders set to Hidden take no mouse input in WPF, so
                // clicks come only from visible slots, and the tag is used directly without the
                // skip-empty search that ShowCurPic does.
                int intTag = int.Parse((sender as Border).Tag.ToString());
                this.mintCurTag = intTag;
                this.ChangeBorderBrush(intTag);
                this.ShowBigPic(intTag);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgBackword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The back arrow does nothing at or below mintMinTag.
            if (this.mintCurTag <= this.mintMinTag)
            {
                return;
            }
            // Steps one tag down and lets ShowCurPic skip empty slots downward. Example:
            // thumbnails at 2 and 5 with current tag 5: the tag becomes 4, the search passes 4 and
            // 3, and tag 2 is shown.
            this.mintCurTag--;
            ShowCurPic(this.mintCurTag, false);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Dropping the collection releases the cached picture bytes along with the window.
            mcolBigPic = null;
        }

        private void imgForword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mintCurTag >= this.mintMaxTag)
            {
                return;
            }
            // Steps one tag up and lets ShowCurPic skip empty slots upward. Example: thumbnails at
            // 1, 4 and 9 with current tag 4: the tag becomes 5, the scan covers 5 to 9, and tag 9
            // is shown.
            this.mintCurTag++;
            ShowCurPic(this.mintCurTag, true);
        }

        /// <summary>
        /// Rejects tags outside the range mintMinTag to mintMaxTag, then searches in the given
        /// direction for the nearest filled thumbnail; that control's tag becomes the current tag,
        /// and the big picture and highlight follow it. If no control is found, nothing is shown or
        /// highlighted.
        /// </summary>
        private void ShowCurPic(int intTag, bool blnForward)
        {
            try
            {
                if (intTag > this.mintMaxTag)
                {
                    return;
                }
                if (intTag < this.mintMinTag)
                {
                    return;
                }
                Image img;
                if (blnForward)
                {
                    img = this.GetNextAvailableSmallImage(intTag);
                }
                else
                {
                    img = this.GetPrevAvailableSmallImage(intTag);
                }
                if (img != null)
                {
                    // Image.Tag must hold the slot number, numbered the same way as the Border
                    // tags.
                    int intGetTag = int.Parse(img.Tag.ToString());
                    this.mintCurTag = intGetTag;
                    this.ShowBigPic(intGetTag);
                    this.ChangeBorderBrush(intGetTag);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowBigPic(int intTag)
        {
            string strDBFieldName;
            MySqlDataReader objMySqlDataReader = null;
            try
            {
                // Tag 1 reads big_pic and tags 2 to gConst.MAX_ITEM_PICS read big_picN; any other
                // tag returns at once.
                switch (intTag)
                {
                    case 1:
                        strDBFieldName = "big_pic";
                        break;
                    default:
                        if (intTag < 2 || intTag > gConst.MAX_ITEM_PICS)
                        {
                            return;
                        }
                        strDBFieldName = "big_pic" + intTag.ToString();
                        break;
                }
                // A cache hit shows the stored bytes without any query.
                if (mcolBigPic[intTag - 1].IsLoaded)
                {
                    gFun.ShowPicFromByteArray(this.imgBigPic, mcolBigPic[intTag - 1].arrayBigPic);
                }
                else
                {
                    // The wait cursor covers the query; the finally block resets it on every path,
                    // including the early return and the cache hit.
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Only the goods id is a parameter; the column name is built from the integer
                    // tag checked above.
                    MySqlCommand objCommand = new MySqlCommand(@"select " + strDBFieldName + @" 
from goods_pic where goods_id=@goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    objCommand.Parameters.AddWithValue("@goods_id", this.mstrGoodsID);
                    objMySqlDataReader = objCommand.ExecuteReader();
                    if (objMySqlDataReader.Read())
                    {
                        // A null column clears the big picture but is not cached, so that tag is
                        // queried again the next time it is shown. If no row is read, the big
                        // picture stays as it was.
                        if (!(objMySqlDataReader[strDBFieldName] is System.DBNull))
                        {
                            byte[] arrPic = (byte[])objMySqlDataReader[strDBFieldName];
                            gFun.ShowPicFromByteArray(this.imgBigPic, arrPic);
                            this.UpdateColBigPic(arrPic, intTag - 1);
                        }
                        else
                        {
                            this.imgBigPic.Source = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                if (objMySqlDataReader != null)
                {
                    objMySqlDataReader.Close();
                    objMySqlDataReader = null;
                }
            }
        }

        private void btnUploadPic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared before the modal upload dialog and checked after it closes, the same
                // pattern as the detail edit.
                gVar.NeedRefreshPic = false;
                UploadPicsWindow win = new UploadPicsWindow();
                win.ReceiveData(mstrGoodsID, mstrGoodsInfo);
                win.ShowDialog();
                if (gVar.NeedRefreshPic)
                {
                    // Reloading rereads every thumbnail and the main picture. The big picture
                    // cache is cleared first, so big pictures are read again when shown.
                    this.InitColBigPic();
                    LoadAllPics(mstrGoodsID);
                    // After the reload the picture flag is cleared and the gVar flags
                    // NeedRefreshGoods_Goods and NeedRefreshGoods_Popup are set to true.
                    gVar.NeedRefreshPic = false;
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefreshGoods_Popup = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
