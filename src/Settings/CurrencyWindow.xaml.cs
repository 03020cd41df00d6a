/*
 * Shows the owner's currencies in a grid and lets the user add or edit a currency, delete one,
 * change exchange rates and choose the primary currency, each through a modal child dialog.
 * LoadDataFromDB builds a SELECT whose computed columns (has_right_edit, can_modify_ex_rate,
 * has_right_delete, ex_rate_new, date_new) carry the user's rights and display text into each row,
 * then binds the table to the grid. Every dialog helper clears the shared flag
 * gVar.NeedRefreshCurrency_Currency before ShowDialog and reloads only if the dialog set it back
 * to true. While no primary currency code is set, the window refuses to close and sends the user
 * to add a currency or pick a primary one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using System.Data;


namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CurrencyWindow : Window
    {
        /// <summary>
        /// Row id of the selected grid row, kept by grd_SelectionChanged; null when nothing is
        /// selected, and a double-click then does nothing.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// Holds the one table "ds" that LoadDataFromDB refills on each reload and binds to the
        /// grid.
        /// </summary>
        private System.Data.DataSet mDS = new System.Data.DataSet();
        /// <summary>
        /// Set to true by LoadDataFromDB when a loaded row has is_primary = 1; nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool mblnExistPrimaryCurrency;

        public CurrencyWindow()
        {
            // InitializeComponent must run first so grd and the images exist. Permission runs
            // after the load so that SetVisiblePrimaryCurrency sees mblnExistPrimaryCurrency
            // already set.
            try{
                InitializeComponent();
                LoadDataFromDB();
                Permission();
            
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        
        /// <summary>
        /// The primary-currency button becomes visible only when the trial or edition check passes
        /// and the user is admin or may edit currencies. In addition, either no primary row has
        /// been loaded, or CurrencyClass reports that no currency is in use yet. In every other
        /// case it stays collapsed.
        /// </summary>
        private void SetVisiblePrimaryCurrency(){
            try{
                imgPrimaryCurrency.Visibility = Visibility.Collapsed;

                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType==5)
                {
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                    {
                        if (!mblnExistPrimaryCurrency)
                        {
                            imgPrimaryCurrency.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if(CurrencyClass.HasAnyCurrencyBeingUsed()==false){
                                imgPrimaryCurrency.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

		/// <summary>
		/// Hides the add button, the primary-currency button and the first grid column first, then
		/// reveals each one the user's flags allow.
		/// </summary>
		private void Permission()
		{
			try
			{

				imgAdd.Visibility = Visibility.Hidden;
                imgPrimaryCurrency.Visibility = Visibility.Hidden;

				grd.Columns[0].Visibility = Visibility.Collapsed;
				
				if(gVar.gUser.IsAdmin==1 || gVar.gUser.CurrencyAdd==1){
                    imgAdd.Visibility = Visibility.Visible;
				}

				// The first column is shown when the user holds any one of edit or delete rights,
				// or is admin.
				if(gVar.gUser.IsAdmin==1 || gVar.gUser.CurrencyEdit==1 || gVar.gUser.CurrencyDelete==1){
					grd.Columns[0].Visibility=Visibility.Visible;
				}

                // Makes the final decision on the primary-currency button, replacing the Hidden
                // set above.
                SetVisiblePrimaryCurrency();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

        /// <summary>
        /// The query is rebuilt on each call, so the computed right columns follow the current user
        /// flags and primary-currency state.
        /// </summary>
        private void LoadDataFromDB(){
            try{
                mDS.Clear();

                

                string strSQL = "select *";

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1) {
					strSQL += ",1 as has_right_edit ";
                    // With no primary currency code, no row gets can_modify_ex_rate = 1. Rates are
                    // shown against the primary code in ex_rate_new below.
                    if (gFun.IsNullOrEmpty(gVar.PrimaryCurrency.CurrencyCode))
                    {
                        strSQL += ",0 as can_modify_ex_rate ";
                    }else{
						// With a primary currency set, only non-primary rows (is_primary = 0) may
						// have their rate changed.
						strSQL += ",if (is_primary=0,1,0) as can_modify_ex_rate ";
                    }
                }else {
					strSQL += ",0 as has_right_edit,0 as can_modify_ex_rate ";
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyDelete == 1) {
					// The primary row always gets has_right_delete = 0.
					strSQL += ",if (is_primary=0,1,0) as has_right_delete ";
                }
                else {
					strSQL += ",0 as has_right_delete ";
                }

                // ex_rate_new starts as an empty placeholder that the loop fills. date_new is text
                // from MySQL DATE_FORMAT, which is NULL when updated_date_ex_rate is NULL.
                strSQL+=",'' as ex_rate_new ,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new";
                
                strSQL +=" from currency ";

                strSQL+=" where owner_id=@owner_id";

                // Outside the trial or edition case, only the primary row is listed.
                if(gVar.gblnIsUsingOnlineTrial==false && gVar.gLicense.EditionType!=5){
                    strSQL +=" and is_primary=1 ";
                }


                // The primary row comes first; the rest follow in currency-code order.
                strSQL+=" order by is_primary desc,currency_code asc";
                MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection));
                ad.SelectCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                ad.SelectCommand.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // mDS.Clear removed the rows but kept the table, so Fill refills "ds", which is
                // read below as Tables[0].
                ad.Fill(mDS, "ds");

                string strExRateNew;
                string strDateNew;
                string strDateTime;
                int intIsPrimary;
                for(int i=0;i<mDS.Tables[0].Rows.Count;i++){
                    // is_primary is parsed from its text. A null or non-numeric value throws here,
                    // and the catch skips the rest of the load.
                    intIsPrimary=int.Parse(mDS.Tables[0].Rows[i]["is_primary"].ToString());
                    if(intIsPrimary==1){
                        mblnExistPrimaryCurrency = true;
                    }

                    strDateTime = mDS.Tables[0].Rows[i]["date_new"].ToString();

                    strExRateNew = "";
                    strDateNew = "";
                    // Only non-primary rows that have a rate update date get display text; the
                    // primary row and never-updated rows show blanks. The text is "1 <code> =
                    // <rate> <primary code>", with the rate formatted by gFun.Thousands using
                    // SysPara.ExchangeRateDP.
                    if (intIsPrimary == 0 && strDateTime!=null && strDateTime.Length>0)
					{
                        strExRateNew = "1 " + mDS.Tables[0].Rows[i]["currency_code"].ToString() + " = "
                            + gFun.Thousands(decimal.Parse(mDS.Tables[0].Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP)
                            + " " + gVar.PrimaryCurrency.CurrencyCode;

                        strDateNew = gFun.FoarmatDateTimeWithSysFormat(mDS.Tables[0].Rows[i]["date_new"].ToString());
					}

					// Writes back into the filled rows, so the raw date_new text is replaced by
					// the system-formatted date or a blank.
					mDS.Tables[0].Rows[i]["ex_rate_new"] =strExRateNew;
                    mDS.Tables[0].Rows[i]["date_new"] =strDateNew;
                }
                    
                grd.ItemsSource=mDS.Tables[0].DefaultView;

                txtTotal.Text = mDS.Tables[0].Rows.Count.ToString();

                // A change flagged by a dialog empties the shared gVar.colCurrencies cache. The
                // flag is reset afterwards so later reloads leave the cache alone.
                if(gVar.NeedRefreshCurrency_Currency==true){
                    ClearcolCurrencies();
                }
                gVar.NeedRefreshCurrency_Currency = false;


                
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Window_Closed reloads this cache through CurrencyClass.LoadCurrencies when it finds it
        /// empty.
        /// </summary>
        private void ClearcolCurrencies()
        {
            gVar.colCurrencies.Clear();
        }

        /// <summary>
        /// Opens the edit dialog for one row id. Because the flag is cleared first, only a change
        /// saved in the dialog sets gVar.dtCurrencies to null and triggers the reload.
        /// </summary>
        private void ShowEdit(string strID){
            try{

                gVar.NeedRefreshCurrency_Currency = false;

                CurrencyEditWindow win = new CurrencyEditWindow();
                win.Owner = (CurrencyWindow)Window.GetWindow(this);
                win.ReceiveData(gConst.OP_TYPE_EDIT, strID);
                win.ShowDialog();

                if(gVar.NeedRefreshCurrency_Currency==true){
                    gVar.dtCurrencies = null;

                    LoadDataFromDB();
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked image's Tag carries the row id; a null Tag means there is no row to
            // edit.
            Image img = (Image)sender;
            if (img.Tag == null)
            {
                return;
            }
            ShowEdit(img.Tag.ToString());
        }

        /// <summary>
        /// Checks the database at click time: the primary row and any currency that CurrencyClass
        /// reports as used are refused, each with its own message. Only then is confirmation asked.
        /// The grid reloads only when DeleteClass reports success.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try{
                Image img=(Image)sender;
                if(img.Tag==null){return;}
                string strID=img.Tag.ToString();

                if(MysqlClass.ExistedData("select row_id from currency where row_id="+strID+" and is_primary=1 ")==true){
                    MessageBox.Show(gFun.ReadTextFromLanguage("11352"));
                    return;
                }

                if(CurrencyClass.IsCurrencyUsed(strID)==true){
                    MessageBox.Show(gFun.ReadTextFromLanguage("11353"));
                    return;
                }


                if(MessageBox.Show(gFun.ReadTextFromLanguage("30020"),gFun.ReadTextFromLanguage("30021"),MessageBoxButton.YesNo)==MessageBoxResult.Yes){
                    if(DeleteClass.DeleteCurrency(strID)==true){
                        LoadDataFromDB();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }

            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only for admins or users with currency edit rights.
        /// </summary>
        private bool HasRightModify(string strID,bool blnShowMsg=true){
            bool blnOK = false;
            try{
				if(gVar.gUser.IsAdmin==1 || gVar.gUser.CurrencyEdit==1){
                    blnOK = true;
                }
                else{
                    blnOK = false;
                }

            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
            return blnOK;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Edits the row that grd_SelectionChanged recorded, and only for admins or users with
            // edit rights.
            try{if(mstrID==null){return;}

                if(gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
                {
                    ShowEdit(mstrID);
                }


            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
             // Closes the shared small tooltip when the pointer leaves the grid.
             gVar.SmallTooltip.IsOpen = false;
        }

        private void imgPrimaryCurrency_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetPrimaryCurrency();
        }

        /// <summary>
        /// After a change, the list is reloaded before the button is recomputed, because the reload
        /// updates mblnExistPrimaryCurrency.
        /// </summary>
        private void SetPrimaryCurrency(){
            try{
                gVar.NeedRefreshCurrency_Currency = false;

                CurrencyPrimaryWindow win=new CurrencyPrimaryWindow();
                win.Owner=(CurrencyWindow)Window.GetWindow(this);
                win.ShowDialog();

                if(gVar.NeedRefreshCurrency_Currency==true){
                    LoadDataFromDB();
                    SetVisiblePrimaryCurrency();
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                 // Reads row_id from the bound DataRowView so that mstrID follows the selection.
                 gVar.SmallTooltip.IsOpen = false;
				if (grd.SelectedItem != null)
				{
					DataRowView row = (DataRowView)grd.SelectedItem;
					mstrID = row.Row["row_id"].ToString();
				}
				else
				{
					mstrID = null;
				}
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e,grd);
        }

		private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            AddCurrency();
		}

        /// <summary>
        /// Follows the same flag pattern as ShowEdit, with a null id because the dialog opens in
        /// add mode.
        /// </summary>
        private void AddCurrency(){
			try
			{
                gVar.NeedRefreshCurrency_Currency = false;
				CurrencyEditWindow win = new CurrencyEditWindow();
				win.Owner = (CurrencyWindow)Window.GetWindow(this);
                win.ReceiveData(gConst.OP_TYPE_ADD,null);
				win.ShowDialog();
                if(gVar.NeedRefreshCurrency_Currency==true){
                    gVar.dtCurrencies = null;

                    LoadDataFromDB();
                }

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
        }

        /// <summary>
        /// With no primary currency code, closing is cancelled. An empty list sends the user to
        /// AddCurrency; otherwise the user is sent to SetPrimaryCurrency. Both paths open a modal
        /// dialog from inside the Closing handler.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
             try{
                if(gFun.IsNullOrEmpty(gVar.PrimaryCurrency.CurrencyCode)==true){
                    // Counts the rows as LoadDataFromDB filtered them, so outside the trial or
                    // edition case only primary rows are counted.
                    if (mDS.Tables[0].Rows.Count <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11395"));                         
                        e.Cancel = true;
                        AddCurrency();
                    }
                    else
                    {
                        MessageBox.Show( gFun.ReadTextFromLanguage("11394"));
                        e.Cancel = true;
                        SetPrimaryCurrency();
					}

                }

             }catch(Exception ex){
                MessageBox.Show(ex.Message);
             }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try{
                // Only warns here; the enforcement happens in Window_Closing.
                if(gVar.PrimaryCurrency.CurrencyCode==null || gVar.PrimaryCurrency.CurrencyCode.Length<=0){
                    MessageBox.Show(gFun.ReadTextFromLanguage("11396"));
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the exchange-rate dialog for one currency id and reloads only when it set the
        /// refresh flag. Unlike the edit and add dialogs, this path leaves gVar.dtCurrencies as it
        /// is.
        /// </summary>
        private void ModifyExRate(string strCurrencyID){
            try{

                gVar.NeedRefreshCurrency_Currency = false;

                CurrencyEditExRate win = new CurrencyEditExRate();
                win.Owner= this;
                win.ReceiveData(strCurrencyID);
                win.ShowDialog();

                if(gVar.NeedRefreshCurrency_Currency==true){

                    LoadDataFromDB();

                }

            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private void imgExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A null Tag means there is no currency id, so nothing opens.
            Image img = (Image)sender;
            if (img.Tag == null) {
                return;
            }
            ModifyExRate(img.Tag.ToString());
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Reloads the shared currency cache when it is null or empty, for example after
            // LoadDataFromDB cleared it following a change.
            if(gVar.colCurrencies==null || gVar.colCurrencies.Count<=0){
                CurrencyClass.LoadCurrencies(false);
            }
        }
    }
}
