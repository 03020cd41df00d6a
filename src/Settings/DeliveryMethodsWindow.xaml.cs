/*
 * Lists the delivery_way rows that belong to the current owner in a grid, and opens
 * DeliveryMethodsSetupWindow as a modal dialog to add or edit a row. LoadDataFromDB fills the
 * grid, the total count and per-row edit and delete flags taken from the current user's rights.
 * Permission shows or hides the add image. Each add or edit path clears
 * gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow before the dialog opens and reloads only
 * if the flag is true once the dialog returns. A selection change stores the selected row_id in
 * mstrID, which double-click editing then uses.
 */
namespace seltalor.Settings
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using seltalor.MyClass;
    using MySql.Data.MySqlClient;

    public partial class DeliveryMethodsWindow : Window//物流管理->物流方式设置
    {
        /// <summary>
        /// 当前操作的id
        /// </summary>
        private string mstrID;

        /// <summary>
        /// InitializeComponent has to run first because both calls after it write to named controls
        /// such as grd, txtTotal and imgAdd.
        /// </summary>
        public DeliveryMethodsWindow()
        {
            try
            {
                InitializeComponent();
                LoadDataFromDB();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Permission()
        {
            try
            {
                // The admin right overrides the specific add right, and any value other than 1 in
                // both counts as no right. Hidden, unlike Collapsed, keeps the space the image
                // takes in the layout.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.DeliveryMethodsAdd == 1)
                {
                    this.imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    this.imgAdd.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //从数据库读取数据
        private void LoadDataFromDB()
        {
            try
            {
                DataSet ds = new DataSet();
                // The two constant-zero columns give every result row writable has_right_edit and
                // has_right_delete fields, which the loop below overwrites. Rows come back in
                // row_id order.
                MySqlCommand cmd = new MySqlCommand("select *,  0 as has_right_edit, 0 as has_right_delete  from delivery_way  where owner_id=" + gVar.gstrOwnerID + " order by row_id asc", MysqlClass.Connection);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(ds, "ds");
                // The rights depend only on the user, so every row gets the same pair. For
                // example, a non-admin with DeliveryMethodsEdit 1 and DeliveryMethodsDelete 0 gets
                // has_right_edit 1 and has_right_delete 0 on all rows. An empty result skips the
                // loop and shows a total of 0.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int editRight = 0;
                    int delRight = 0;
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        editRight = 1;
                        delRight = 1;
                    }
                    else
                    {
                        if (gVar.gUser.DeliveryMethodsEdit == 1)
                        {
                            editRight = 1;
                        }
                        if (gVar.gUser.DeliveryMethodsDelete == 1)
                        {
                            delRight = 1;
                        }
                    }
                    ds.Tables[0].Rows[i]["has_right_edit"] = editRight;
                    ds.Tables[0].Rows[i]["has_right_delete"] = delRight;
                }
                this.grd.ItemsSource = ds.Tables[0].DefaultView;
                this.txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
                // Clearing the flag after a successful load marks the list as current.
                gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void ShowEdit(string strID)
        {
            // The flag is reset before the dialog so that a true value left from earlier cannot
            // cause a reload. ShowDialog blocks until the dialog closes, and then the flag decides
            // whether the grid reloads.
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
            try
            {
                var win1 = new DeliveryMethodsSetupWindow();
                win1.Owner = Window.GetWindow(this);
                win1.PassParameters(gConst.OP_TYPE_EDIT, strID);
                win1.ShowDialog();
                if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
                {
                    LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked image's Tag carries the row id of its grid row.
            string strID = (sender as Image).Tag.ToString();

            ShowEdit(strID);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                // The checks run in order: in use, then user confirmation, then deletion. A
                // refusal at either of the first two leaves the data untouched.
                string strID = (sender as Image).Tag.ToString();
                //如果物流方式已经使用了,则不能删除
                if (sysFun.IsUsedDeliveryMethods(strID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                if (DeleteClass.DeleteDeliveryMethod(strID) == true)
                {
                    // On success the methods flag is set and the grid is reloaded before the
                    // confirmation message appears, so the row is already gone when the message is
                    // read.
                    sysFun.SetFlagOfDeliveryMethods(true);
                    LoadDataFromDB();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Add mode passes no id to the dialog. The flow is the same as in
            // imgAdd_MouseLeftButtonDown.
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;

            var win1 = new DeliveryMethodsSetupWindow();
            win1.Owner = Window.GetWindow(this);
            win1.PassParameters(gConst.OP_TYPE_ADD);
            win1.ShowDialog();
            if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
            {
                LoadDataFromDB();
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrID is null when no row is selected. The edit right is checked here because a
                // double-click reaches ShowEdit without going through the per-row edit image.
                if (mstrID == null) return; 
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.DeliveryMethodsEdit == 1)
                {
                    ShowEdit(mstrID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // gVar.SmallTooltip is shared, so leaving the grid closes it.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    var selectitem = (DataRowView)grd.SelectedItem;
                    // row_id is kept as a string because ShowEdit and the setup dialog take the id
                    // in that form.
                    mstrID = selectitem.Row["row_id"].ToString();
                }
                else
                {
                    mstrID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This image is visible only to admins or to users with the add right, as set by
            // Permission.
            gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;

            var win1 = new DeliveryMethodsSetupWindow();
            win1.Owner = Window.GetWindow(this);
            win1.PassParameters(gConst.OP_TYPE_ADD);
            win1.ShowDialog();
            if (gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow)
            {
                LoadDataFromDB();
            }
        }
    }
}
