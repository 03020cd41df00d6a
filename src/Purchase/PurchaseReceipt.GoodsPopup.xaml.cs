/*
 * Handles the goods search popup of the purchase receipt control. The selection-changed handler
 * records the chosen goods ID. Double-click or Enter on the list then confirms that ID against the
 * grid row being edited: unchanged goods just close the popup, other goods go through AddToCart,
 * and a failed add keeps the popup open. Paging, picture and key events are passed to GridClass,
 * with the current name text box as the search term. Grid key handling is skipped while the popup
 * is open.
 */
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        private delegate void ThreadDelegate();
        /// <summary>
        /// Does nothing when no list item has been selected. The current name box's Tag is the key
        /// that GetIndexOfmcolGoods uses to find the edited row in mcolGoodsChose.
        /// </summary>
        private void HandleConfirmGoodsPopup()
        {
            string strTxtTag;
            int intIndexOfList;
            bool blnFindChangeds = false;

            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    strTxtTag = mtxtCurGoodsName.Tag.ToString();
                    intIndexOfList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTxtTag);
                    // A null GoodsID marks an empty row, so blnFindChangeds is true only when the
                    // edited row already holds goods.
                    if (mcolGoodsChose[intIndexOfList].GoodsID != null)
                    {
                        blnFindChangeds = true;
                    }

                    //如果选择的是该GoodsID（代表输入框内容未更改的现有商品）
                    if (blnFindChangeds && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndexOfList].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;
                        // The goods name is written back only when the box is blank or already
                        // equal to it. For example, a blank box on a row holding "X" becomes "X".
                        if ((mtxtCurGoodsName.Text.Trim().Length <= 0) || (mcolGoodsChose[intIndexOfList].GoodsName.Equals(mtxtCurGoodsName.Text.Trim())))
                        {
                            mtxtCurGoodsName.Text = mcolGoodsChose[intIndexOfList].GoodsName;
                        }
                        mtxtCurGoodsName.Focus();
                        return;
                    }
                    else if (AddToCart(mstrGoodsIDOnListView, true, decimal.One, false, 1, true, mintSNPopup, true, null))//创建新的一行商品
                    {
                        //"添加的ＧoodsID"为最后一行时＆&＆最后一行不是空行
                        if (!blnFindChangeds && (mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null))
                        {
                            //获取“最后非空行”的序列号，对应mintSN
                            intIndexOfList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                            //添加一个空行
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_PURCHASE, txtTotalRows, 1, mblnIsReturn);
                            //定位行
                            sysFun.FocusTextBoxOnGrid(grd, intIndexOfList, "txtQty");
                        }
                        else
                        {
                            // This runs when the edited row already held goods, or when the last
                            // row is still empty. No new row is added in either case, so focus
                            // returns to the name box.
                            mtxtCurGoodsName.Focus();
                        }

                        // Row numbers are recomputed after the insert. Clearing ItemsSource leaves
                        // the list empty for the next search.
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    }
                    else
                    {
                        // AddToCart returned false. The popup stays open and scrolls to its first
                        // row so the user can choose again.
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including a non-numeric goods ID in int.Parse, is only shown in a
                // message box. Changes made before the error are kept.
                MessageBox.Show(ex.Message);
            }
        }
        #region 事件
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard navigation inside the list, and moving between the list and the name box,
            // is handled by GridClass.
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HandleConfirmGoodsPopup();
        }

        private void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                HandleConfirmGoodsPopup();
            }
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the selected goods ID, which HandleConfirmGoodsPopup reads on confirmation.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The first argument selects the paging direction. Both reuse the current name
            // text as the search term.
            GridClass.ListViewPaging(gConst.PREV_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(gConst.NEXT_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // While the popup is open, the grid's own key handling is skipped so that keys act
                // on the search list.
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup without changing the grid row or the recorded selection.
            popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the same paging controls and search text as the paging handlers, so the
            // picture view can work with the same result set.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
        #endregion
    }
}
