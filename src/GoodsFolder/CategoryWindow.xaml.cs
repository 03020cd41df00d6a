/*
 * Loads the goods category tree from the database into trvCategory. The Selected handler caches
 * the chosen node's name, its "id-level-issys" string and its parent's string. Every button
 * handler splits those cached strings on '-' into id (part 0), level (part 1) and system flag
 * (part 2), and returns early when nothing is selected. ReceiveData must be called after
 * construction: it stores the message id, which decides between the manage buttons and the OK
 * button, and then does the first load. Adds and edits go through a modal CategoryEditWindow,
 * while deletes run SQL directly; both reload the tree afterwards.
 */
using seltalor.MyClass;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Goods category tree. Opened with message id 0 (goods list) it maintains the categories
    /// (add, rename, delete through CategoryEditWindow) and sets gVar.NeedRefreshCategory_Goods
    /// after a change. Opened by a report it picks one category and hands it back through
    /// gVar.CategoryID, CategoryName and CategoryLevel; closing without a choice leaves them.
    /// </summary>
    public partial class CategoryWindow : Window
    {
        /// <summary>
        /// 0 means manage mode; any other value means pick mode, and only pick mode lets a
        /// double-click confirm the choice.
        /// </summary>
        private int mintMsgID;
        /// <summary>
        /// The same DataSet instance is passed to every reload of the tree.
        /// </summary>
        private DataSet mDataSetCategory = new DataSet();
        /// <summary>"id-level-issys" of the selected node and of its parent.</summary>
        private string mstrSelectedIDLevelSysFlag;
        private string mstrParentIDLevelSysFlag;
        /// <summary>
        /// Used as the parent name on add, the current name on edit, the text in the delete prompt,
        /// and the value returned on OK.
        /// </summary>
        private string mstrSelectedCategoryName;

        public CategoryWindow()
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

        public void ReceiveData(int intMsgID)
        {
            try
            {
                mintMsgID = intMsgID;
                bool blnManage = (mintMsgID == 0);
                btnAdd.Visibility = blnManage ? Visibility.Visible : Visibility.Collapsed;
                btnEdit.Visibility = blnManage ? Visibility.Visible : Visibility.Collapsed;
                btnDelete.Visibility = blnManage ? Visibility.Visible : Visibility.Collapsed;
                btnOK.Visibility = blnManage ? Visibility.Collapsed : Visibility.Visible;

                LoadCategory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadCategory()
        {
            // The cached selection is cleared before each reload. Until a node is picked again,
            // every button returns early instead of acting on an id that may have just been
            // deleted.
            mstrSelectedIDLevelSysFlag = null;
            mstrParentIDLevelSysFlag = null;
            mstrSelectedCategoryName = null;
            GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, true);
        }

        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selected bubbles up from the TreeViewItem, so OriginalSource is the item itself.
                // Its Header must be the bound DataRowView, or the cast throws and the catch shows
                // the error.
                TreeViewItem selectedItem = e.OriginalSource as TreeViewItem;
                DataRowView selectData = (DataRowView)selectedItem.Header;
                mstrSelectedCategoryName = selectData["category_name"].ToString();
                mstrSelectedIDLevelSysFlag = selectData["id_level_issys"].ToString();

                TreeViewItem parentTreeViewItem = gFun.GetParentTreeViewItem(selectedItem);
                if (parentTreeViewItem != null)
                {
                    mstrParentIDLevelSysFlag = ((DataRowView)parentTreeViewItem.Header)["id_level_issys"].ToString();
                }
                else
                {
                    // A root node has no parent TreeViewItem, so the parent string stays null.
                    mstrParentIDLevelSysFlag = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void trvCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // In manage mode a double-click does nothing. In pick mode it raises btnOK's Click, so
            // the choice takes the same path as the button.
            if (mintMsgID != 0)
            {
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK leaves the window open and the gVar values unchanged.
            if (mstrSelectedIDLevelSysFlag == null)
            {
                return;
            }

            // Example: "12-2-0" gives CategoryID "12" and CategoryLevel 2.
            gVar.CategoryID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
            gVar.CategoryLevel = int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-'));
            gVar.CategoryName = mstrSelectedCategoryName;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Same rules as the goods list's category menu: no child under a level-1 system category,
        /// at most four levels.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    return;
                }

                string parentID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevelID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');

                // A system flag of 1 on a level-1 node blocks adding a child. For example, "3-1-1"
                // is refused, while "3-2-1" passes this check.
                if (int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-')) == 1 && int.Parse(strLevelID) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30059"));
                    return;
                }

                // The new child sits one level below the selected node, so a node already at
                // MAX_CATEGORY_LEVEL or deeper cannot take a child.
                if (int.Parse(strLevelID) >= gConst.MAX_CATEGORY_LEVEL)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30047"));
                    return;
                }

                // On add, the selected node becomes the parent: its id, name and level are passed,
                // and the new node's id and name are null.
                ShowEdit(gConst.OP_TYPE_ADD, parentID, mstrSelectedCategoryName, strLevelID, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    return;
                }

                string strID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');

                // Level-0 nodes cannot be renamed.
                if (int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-')) == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30036"));
                    return;
                }

                if (int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-')) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30045"));
                    return;
                }

                // On edit, the parent's id and level are passed together with the node's own id
                // and name; the parent name is not needed.
                ShowEdit(gConst.OP_TYPE_EDIT, gFun.SeparateStr(mstrParentIDLevelSysFlag, 0, '-'), null, gFun.SeparateStr(mstrParentIDLevelSysFlag, 1, '-'), strID, mstrSelectedCategoryName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowEdit(int intOPType, string strParentID, string strParentName, string strLevelID, string strID, string strName)
        {
            // The incoming flag is saved and then cleared, so only this dialog can set it. It is
            // ORed back at the end so that an earlier change is not lost. Example: an add sets it
            // true, then a cancelled edit leaves it false, and the final value is still true.
            bool blnChanged = gVar.NeedRefreshCategory_Goods;
            gVar.NeedRefreshCategory_Goods = false;

            CategoryEditWindow oWin = new CategoryEditWindow();
            oWin.PassParameters(intOPType, strParentID, strParentName, strLevelID, strID, strName);
            oWin.Owner = this;
            // ShowDialog blocks until the editor closes, so the check below sees the editor's
            // result.
            oWin.ShowDialog();

            if (gVar.NeedRefreshCategory_Goods)
            {
                LoadCategory();
            }

            // The goods list reloads its tree after this window closes when anything changed.
            gVar.NeedRefreshCategory_Goods = gVar.NeedRefreshCategory_Goods || blnChanged;
        }

        /// <summary>
        /// Deletes the category with its subcategories when no goods use any of them.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    return;
                }

                string strID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                int intLevelID = int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-'));

                if (intLevelID == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30037"));
                    return;
                }

                if (int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-')) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30046"));
                    return;
                }

                MysqlClass.CloseCnn();

                // The result is appended directly after "in", so it must be a complete
                // parenthesised list covering the node and its subcategories.
                string strAllCategoryID = GoodsClass.GetAllCategoryID(strID, intLevelID);

                // Any goods row in any of these categories blocks the delete; "limit 0,1" stops at
                // the first match.
                if (MysqlClass.ExistedData("select * from goods where category_id in " + strAllCategoryID + " limit 0,1"))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + mstrSelectedCategoryName, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Only when at least one row is deleted are the flag set, the message shown
                    // and the tree reloaded.
                    if (MysqlClass.ExecuteSQL("delete from goods_category where category_id in " + strAllCategoryID) > 0)
                    {
                        gVar.NeedRefreshCategory_Goods = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                        LoadCategory();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The connection is closed on every exit path, including the early returns and
                // exceptions.
                MysqlClass.CloseCnn();
            }
        }
    }
}
