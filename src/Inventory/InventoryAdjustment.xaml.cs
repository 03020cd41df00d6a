/*
 * Runs a stock-count document screen. It holds the counted goods rows in mcolGoodsChose and pages
 * them into the grid. For each row it derives book inventory, unit cost, a profit-or-loss quantity
 * (counted minus inventory) and an amount from the database, as of the document's warehouse and
 * deadline. ReceiveData picks add, edit or view mode and loads the header before the rows. The
 * warehouse and deadline live in static fields that UpdateFlag changes, and
 * SelectDeadlineWarehouse then drives UpdateInventoryAndCost. Save writes the header and rows in
 * one MySQL transaction, using mcolGoodsRemove and the loaded snapshot mcolGoodsOriginal, and then
 * reloads the document in edit mode.
 */
using seltalor.GoodsFolder;
using seltalor.MyClass;
using seltalor.Settings;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Inventory
{
	/// <summary>
	/// Interaction logic for InventoryAdjustment.xaml
	/// </summary>
	public partial class InventoryAdjustment : UserControl
	{
		/// <summary>
		/// Every row of the document, including blank placeholder rows whose GoodsID is null;
		/// nearly every loop in this class skips those. The grid is bound only to a page-sized List
		/// built from this collection in ShowPage, so added or removed rows appear only after
		/// ShowPage rebuilds the slice.
		/// </summary>
		ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();

		/// <summary>
		/// Warehouse and deadline of the document. Being static, they are shared by every instance
		/// of this control and can be changed through the static UpdateFlag without an instance.
		/// LoadBaseInfo and UpdateFlag write them; the inventory and cost queries read them.
		/// </summary>
		static string mstrWarehouseID = null;
		static string mstrWarehouseName = null;
		static DateTime mdtDeadline;
		/// <summary>
		/// Deadline as loaded from the database. IsDataChanged treats every saved row as changed
		/// when mdtDeadline differs from it, and Save passes both dates to
		/// CostClass.UpdateFlagWhenSave.
		/// </summary>
		static DateTime mdtOldDeadline;

		/// <summary>
		/// UpdateFlag sets mblnNeedUpdateInventory when the warehouse or deadline really changes.
		/// SelectDeadlineWarehouse clears both flags before opening its dialog and recalculates
		/// only if one is set once the dialog closes.
		/// </summary>
		static bool mblnNeedUpdateInventory = false;
		static bool mblnNeedUpdateCost = false;

		/// <summary>
		/// Database row_id of the stock_count header being edited; null in add mode until Save
		/// reads it back. mintOPType holds the add, edit or view mode set by ReceiveData, and is -1
		/// before that.
		/// </summary>
		public static string mstrID = null;
		public static int mintOPType = -1;

		/// <summary>
		/// Rows removed from the list that may already have a saved stock_io row (DetailID). In
		/// edit mode SaveDetail deletes their row_ids, and Save hands the list to
		/// CostClass.UpdateFlagWhenSave.
		/// </summary>
		ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
		/// <summary>
		/// Running serial number passed by ref to the sysFun helpers that create rows; rows are
		/// later found by this SN through control Tags.
		/// </summary>
		int mintSN = 0;
		/// <summary>
		/// Copy of the rows as loaded, taken in LoadDetail. IsDataChanged compares against it, and
		/// HandlePrint exports it when the user declines to save.
		/// </summary>
		ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
		/// <summary>
		/// Grid paging state: 1-based current page, rows per page taken from the page-size combo,
		/// and the page count last computed by GetTotalPage.
		/// </summary>
		int mintCurPage = 1;
		int mintPageSize = 50;
		int mintTotalPage = 0;
		/// <summary>
		/// True until the first Loaded event. It stops cboPageSize_SelectionChanged and
		/// txtGoodsName_TextChanged from reacting while the control is still being set up.
		/// </summary>
		bool mblnFirstTimeLoad = true;

		/// <summary>
		/// SN of the row whose goods-name box last got focus, or -1. AddToCart uses it to replace
		/// that row when a goods item is picked from the search popup.
		/// </summary>
		int mintSNPopup = -1;
		/// <summary>
		/// Fingerprints from GetFlagForNeedSave. The old one is taken after an edit-mode load and
		/// the new one by NeedSave; a difference means there are unsaved changes.
		/// </summary>
		string mstrOldFlagSave;
		string mstrNewFlagSave;

		private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

		/// <summary>
		/// Bound to progressBar.SetValue in InitCtrls. Because the field is static, it targets the
		/// progress bar of the most recently constructed instance.
		/// </summary>
		private static UpdateProgressBarDelegate mDelegateProgressBar;

		/// <summary>
		/// mblnIsThreadRunning stops a second recalculation from starting while one runs.
		/// UpdateUnitCost and UpdateProfitLoss return false early when mblnNeedEndThread is true,
		/// and BeginThreadDelegate resets it to false.
		/// </summary>
		bool mblnIsThreadRunning = false;
		bool mblnNeedEndThread = false;
		/// <summary>
		/// True while a counted-quantity box has focus, so txtCountedQty_TextChanged recalculates
		/// only for typing and not for values set by code or binding.
		/// </summary>
		bool mblnFoucusCountQty = false;
		/// <summary>
		/// Set when rows are added or counted quantities are imported while the goods or import
		/// dialog is open. After the dialog closes, SelectGoods or btnImport_Click runs one
		/// combined update and clears the flag.
		/// </summary>
		bool mblnNeedUpdateInventoryAndCost = false;

		/// <summary>
		/// mblnFoucusGoodsName limits the search popup to typing in a focused goods-name box.
		/// mtxtCurGoodsName is that box, and its Tag gives the row SN. mstrGoodsIDOnListView is the
		/// goods id currently selected in the popup list.
		/// </summary>
		bool mblnFoucusGoodsName = false;
		TextBox mtxtCurGoodsName = null;
		string mstrGoodsIDOnListView;

		/// <summary>
		/// Indexes into grd.Columns. UpdateUDFTitle assumes the other four goods UDF columns follow
		/// INDEX_UDF1 directly, at indexes 15 to 18.
		/// </summary>
		private const int INDEX_MODEL = 4;
		private const int INDEX_SPEC = 5;
		private const int INDEX_WAREHOUSE = 7;
		private const int INDEX_BATCH_NO = 8;
		private const int INDEX_UNIT_COST = 11;
		private const int INDEX_AMOUNT = 12;
		private const int INDEX_UDF1 = 14;
		private const int INDEX_BARCODE = 19;

		/// <summary>
		/// Sets up controls, UDF columns and column visibility before any caller runs ReceiveData.
		/// A failure is shown in a message box instead of being thrown, so the control is still
		/// created.
		/// </summary>
		public InventoryAdjustment()
		{
			try
			{
				InitializeComponent();
				InitCtrls();
				UpdateUDFTitle();
				InitVar();
				SetVisibleBatchNo();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Rounds the row count, blank rows included, up over the page size. For example, 120 rows
		/// at 50 per page gives 2 full pages with a remainder of 20, so 3. An empty list gives 0,
		/// not 1.
		/// </summary>
		int GetTotalPage()
		{
			int result = 1;
			try
			{
				var rows = mcolGoodsChose.Count;
				result = rows / mintPageSize;
				if (rows % mintPageSize > 0)
					result++;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Moves mintCurPage in the given direction and clamps it to the page count. It then sets
		/// the pager label and buttons and binds the grid to that page's slice as a new List. An
		/// unknown direction returns before any of this happens.
		/// </summary>
		void ShowPage(int intPageDirection)
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				mintTotalPage = GetTotalPage();

				switch (intPageDirection)
				{
					case gConst.FIRST_PAGE: //to first page
						mintCurPage = 1;
						break;
					case gConst.NEXT_PAGE: // to next page
						mintCurPage += 1;
						if (mintCurPage > mintTotalPage) mintCurPage = mintTotalPage;
						break;
					case gConst.PREV_PAGE: // to previous page
						mintCurPage -= 1;
						if (mintCurPage < 1) mintCurPage = 1;
						break;
					case gConst.LAST_PAGE: // to last page
						mintCurPage = mintTotalPage;
						break;
					case gConst.CURRENT_PAGE: //  page stays unchanged, usually when deleting/inserting items or changing page size
						// Used after rows were added or removed or the page size changed. For
						// example, 3 pages shrinking to 2 pulls page 3 back to 2.
						if (mintCurPage > mintTotalPage) mintCurPage = mintTotalPage;
						else if (mintCurPage < 0) mintCurPage = 1;
						break;
					default:
						return;
				}
				txtCurPageNo.Text = mintCurPage.ToString() + " / " + mintTotalPage.ToString();

				if (mcolGoodsChose.Count == 0)
					spCurPage.Visibility = Visibility.Hidden;
				else
					spCurPage.Visibility = Visibility.Visible;


				// Buttons that lead nowhere are hidden: a single page hides all four, page 1 hides
				// first and previous, and the last page hides next and last.
				if (mintTotalPage <= 1)
				{
					btnFirstPage.Visibility = Visibility.Hidden;
					btnNextPage.Visibility = Visibility.Hidden;
					btnPrevPage.Visibility = Visibility.Hidden;
					btnLastPage.Visibility = Visibility.Hidden;
				}
				else if (mintCurPage == 1)
				{
					btnFirstPage.Visibility = Visibility.Hidden;
					btnPrevPage.Visibility = Visibility.Hidden;
					btnNextPage.Visibility = Visibility.Visible;
					btnLastPage.Visibility = Visibility.Visible;
				}
				else if (mintCurPage > 1 && mintCurPage < mintTotalPage)
				{
					btnFirstPage.Visibility = Visibility.Visible;
					btnPrevPage.Visibility = Visibility.Visible;
					btnNextPage.Visibility = Visibility.Visible;
					btnLastPage.Visibility = Visibility.Visible;
				}
				else
				{
					btnFirstPage.Visibility = Visibility.Visible;
					btnPrevPage.Visibility = Visibility.Visible;
					btnNextPage.Visibility = Visibility.Hidden;
					btnLastPage.Visibility = Visibility.Hidden;
				}

				// Page 3 at 50 rows skips 100 rows and takes up to 50, so with 120 rows it shows
				// the last 20.
				var skipCount = (mintCurPage - 1) * mintPageSize;

				grd.ItemsSource = mcolGoodsChose.Skip(skipCount).Take(mintPageSize).ToList();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Keeps the first row of each goods id and drops later ones; for example, ids 5, 8, 5 lose
		/// the third row. Dropped rows that were already saved go to mcolGoodsRemove so SaveDetail
		/// deletes them. Totals and the page are refreshed only when something was removed.
		/// </summary>
		void RemoveDuplicates()
		{
			try
			{
				// goods ids already seen
				var seenIDs = new HashSet<int>();

				// collect all the items to remove
				List<GoodsChoseClass> toRemove = new List<GoodsChoseClass>();
				foreach (var item in mcolGoodsChose)
				{
					if (item.GoodsID != null && !seenIDs.Add(int.Parse(item.GoodsID)))
					{
						// this is a duplicate of an existing item
						toRemove.Add(item);

						// if the value already exists in the database, track it
						if (!string.IsNullOrEmpty(item.DetailID))
							mcolGoodsRemove.Add(item);
					}
				}

				// remove each item from our collection
				if (toRemove.Count > 0)
				{
					// Rows are gathered first and removed afterwards, because removing from
					// mcolGoodsChose inside its own foreach would break the enumeration.
					foreach (var item in toRemove)
						mcolGoodsChose.Remove(item);

					UpdateTotal();
					ShowPage(gConst.CURRENT_PAGE);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Leaves the wheel event unhandled so it keeps routing to the outer scroll viewer.
		/// </summary>
		private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			e.Handled = false;
		}

		/// <summary>
		/// Showing the bar also resets its value to 0.
		/// </summary>
		public void SetProgressBarVisible(bool blnIsVisible)
		{
			if (blnIsVisible == true)
			{
				progressBar.Visibility = Visibility.Visible;
				ShowProgressBar(0);
			}
			else
			{
				progressBar.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Sets the progress value through the control's dispatcher at Background priority;
		/// Dispatcher.Invoke waits until the value has been set.
		/// </summary>
		public void ShowProgressBar(double dblProgress)
		{
			this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
		}

		/// <summary>
		/// Shows each of the five goods UDF columns only when it is enabled in the system
		/// parameters, with its configured name as the header; disabled ones are collapsed.
		/// </summary>
		void UpdateUDFTitle()
		{
			try
			{
				var intColIndex = INDEX_UDF1; // goods udf1

				if (gVar.SysPara.EnabledGoodsUDF1)
				{
					grd.Columns[intColIndex].Visibility = Visibility.Visible;
					grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName1;
				}
				else
					grd.Columns[intColIndex].Visibility = Visibility.Collapsed;

				intColIndex += 1; // goods udf2

				if (gVar.SysPara.EnabledGoodsUDF2)
				{
					grd.Columns[intColIndex].Visibility = Visibility.Visible;
					grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName2;
				}
				else
					grd.Columns[intColIndex].Visibility = Visibility.Collapsed;

				intColIndex += 1; // goods udf3

				if (gVar.SysPara.EnabledGoodsUDF3)
				{
					grd.Columns[intColIndex].Visibility = Visibility.Visible;
					grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName3;
				}
				else
					grd.Columns[intColIndex].Visibility = Visibility.Collapsed;

				intColIndex += 1; // goods udf4

				if (gVar.SysPara.EnabledGoodsUDF4)
				{
					grd.Columns[intColIndex].Visibility = Visibility.Visible;
					grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName4;
				}
				else
					grd.Columns[intColIndex].Visibility = Visibility.Collapsed;

				intColIndex += 1; // goods udf5

				if (gVar.SysPara.EnabledGoodsUDF5)
				{
					grd.Columns[intColIndex].Visibility = Visibility.Visible;
					grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName5;
				}
				else
					grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Editing controls depend on CanAddEdit. Export needs StockCountExport or admin rights.
		/// The unit cost and amount columns and the totals panel need ViewCost or admin rights. In
		/// add mode the warehouse and deadline panel starts collapsed until SelectDeadlineWarehouse
		/// makes it visible.
		/// </summary>
		void Permission(int intOPType)
		{
			try
			{
				bool blnHasPermission = CanAddEdit(intOPType);

				txtDesc.IsEnabled = blnHasPermission;

				if (blnHasPermission)
				{
					imgDeadline.Visibility = Visibility.Visible;
					spReCalculateInventory.Visibility = Visibility.Visible;

					txtKeywords.Visibility = Visibility.Visible;

					if (gVar.SysPara.EnabledBarcode)
						HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
					else
						HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));

					btnSelectGoods.Visibility = Visibility.Visible;
					btnClearAllGoods.Visibility = Visibility.Visible;
					btnSave.Visibility = Visibility.Visible;

				}
				else
				{

					imgDeadline.Visibility = Visibility.Collapsed;
					spReCalculateInventory.Visibility = Visibility.Collapsed;

					txtKeywords.Visibility = Visibility.Collapsed;

					btnSelectGoods.Visibility = Visibility.Collapsed;
					btnClearAllGoods.Visibility = Visibility.Collapsed;
					// Save uses Hidden rather than Collapsed, so the button keeps its space in the
					// layout.
					btnSave.Visibility = Visibility.Hidden;
				}

				if (gVar.gUser.StockCountExport == 1 || gVar.gUser.IsAdmin == 1)
					btnExport.Visibility = Visibility.Visible;
				else
					btnExport.Visibility = Visibility.Collapsed;

				if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
				{
					grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
					grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
					spTotal.Visibility = Visibility.Visible;
				}
				else
				{
					grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
					grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
					spTotal.Visibility = Visibility.Collapsed;
				}

				if (intOPType == gConst.OP_TYPE_ADD)
					spWarehouseAndDeadline.Visibility = Visibility.Collapsed;
				else
					spWarehouseAndDeadline.Visibility = Visibility.Visible;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Records a new warehouse and deadline and sets mblnNeedUpdateInventory only when either
		/// differs from the stored pair. Choosing the same pair again leaves the flag false, so
		/// SelectDeadlineWarehouse skips recalculation.
		/// </summary>
		public static void UpdateFlag(string strWarehouseID, string strWarehouseName, DateTime dateNew)
		{
			try
			{
				if (mstrWarehouseID != strWarehouseID || mdtDeadline != dateNew)
				{
					mblnNeedUpdateInventory = true;

					mstrWarehouseID = strWarehouseID;
					mstrWarehouseName = strWarehouseName;
					mdtDeadline = dateNew;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Clears the static document id so a new instance never starts with an id left by another
		/// instance.
		/// </summary>
		void InitVar()
		{
			mstrID = null;
		}

		/// <summary>
		/// True only when the user has add, edit or admin rights and the mode is not view. Either
		/// right enables editing in both add and edit mode.
		/// </summary>
		bool CanAddEdit(int intOPType)
		{
			if (gVar.gUser.StockCountAdd == 1 || gVar.gUser.StockCountEdit == 1 || gVar.gUser.IsAdmin == 1)
			{
				if (intOPType != gConst.OP_TYPE_VIEW)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Prepares the grid and controls. It resets the static warehouse id and name, which would
		/// otherwise carry over from a previous instance, and empties the row list.
		/// </summary>
		private void InitCtrls()
		{
			try
			{
				GridClass.SetListViewVisible(lsvSearchGoods);
				mintSN = 0;

				txtDesc.MaxLength = gConst.MAX_LEN_DESC;

				mstrWarehouseID = null;
				mstrWarehouseName = null;

				mcolGoodsChose.Clear();

				if (gVar.SysPara.EnabledBarcode)
					txtKeywords.Visibility = Visibility.Visible;
				else
					txtKeywords.Visibility = Visibility.Hidden;

				// Base visibility of the barcode, model and spec columns is delegated to sysFun;
				// the warehouse column is always collapsed because every row uses the document's
				// warehouse.
				sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

				grd.Columns[INDEX_WAREHOUSE].Visibility = Visibility.Collapsed;

				grd.ItemsSource = null;

				// The page size comes from the per-user ini value, defaulting to "50". The combo
				// is loaded with that value and an upper bound of 100, and mintPageSize reads the
				// selected value back.
				sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT, "PAGE_SIZE", "50"), 100);
				mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

				mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);

				progressBar.Visibility = Visibility.Hidden;

				// The recalculate-cost button is offered only to users who can view cost.
				if (gVar.gUser.CanViewCost())
					btnReCalculateCost.Visibility = Visibility.Visible;
				else
					btnReCalculateCost.Visibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Applies the batches chosen for the row at intIndex through sysFun.HandleSelectBatchNo.
		/// With two or more batches checked, it also refreshes row count, row numbers and scroll
		/// position. In every case it then re-queries inventory for every row, even rows that
		/// already have it, without touching cost, and recomputes profit-or-loss.
		/// </summary>
		public bool AddBatchNo(int intIndex, int intTotalChecked, DataSet oDS)
		{
			bool result = false;

			try
			{
				sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, oDS, ref mintSN);

				if (intTotalChecked >= 2)
				{
					txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString(); ;

					sysFun.UpdateAllRowNo(mcolGoodsChose);

					sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1, false);
				}

				UpdateInventoryAndCost(true, false, true, true);

				result = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Reloads all rows of document strID from stock_io, joined to goods and units, ordered by
		/// sort_id and then row_id. The selected columns follow the enabled system options, and the
		/// reads below check the same options, so a column is read only when it was selected. The
		/// snapshot in mcolGoodsOriginal is taken before edit mode recomputes QTY, so it keeps the
		/// values as stored.
		/// </summary>
		private void LoadDetail(string strID, bool blnNeedCloseCnn)
		{
			string strSQL;
			string strUnitCostOrAmount;

			MySql.Data.MySqlClient.MySqlDataReader oMyDataReader = null;

			try
			{
				// ReceiveData passes false here, so the connection is used as it is.
				if (blnNeedCloseCnn)
					MysqlClass.CloseCnn(false);

				// Both the removal list and the snapshot are reset, because a reload starts the
				// document over from the database.
				mcolGoodsChose.Clear();

				mcolGoodsRemove.Clear();
				mcolGoodsOriginal.Clear();

				strSQL = "select distinct stock_io.* ,goods.goods_code,goods.goods_name";

				if (gVar.SysPara.EnabledModel) strSQL += ",goods.model";
				if (gVar.SysPara.EnabledSpec) strSQL += ",goods.spec";
				if (gVar.SysPara.EnabledGoodsUDF) strSQL += " ,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5";
				if (gVar.SysPara.EnabledBarcode) strSQL += ",goods.barcode";

				strSQL += ",goods.enabled_batch_no";

				if (gVar.SysPara.EnabledBatchNo) strSQL += ",goods_batch_no.batch_no";

				strSQL += ",goods.enabled_batch_no,unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.enabled_double_units,goods.unit_conversion_rate";
				strSQL += " from  goods " +
						" inner join stock_io on stock_io.goods_id=goods.goods_id " +
						" left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
						" left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";

				if (gVar.SysPara.EnabledBatchNo)
					strSQL += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";

				// The voucher type is fixed to the adjustment type, and rows are limited to goods
				// of the current owner.
				strSQL += " where stock_io.voucher_id=@voucher_id and stock_io.voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_ADJUSTMENT + " and goods.owner_id = @owner_id order by stock_io.sort_id asc,stock_io.row_id asc ";

				var cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
				cmd.Parameters.AddWithValue("@voucher_id", strID);
				cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
				oMyDataReader = cmd.ExecuteReader();


				// SNs restart at 1 on every load.
				mintSN = 0;

				while (oMyDataReader.Read())
				{

					var goodsChose = new GoodsChoseClass();
					mintSN++;
					goodsChose.MaxLengthQty = sysFun.GetMaxLengthQty();

					goodsChose.DetailID = oMyDataReader["row_id"].ToString(); ;
					goodsChose.SN = mintSN.ToString();
					goodsChose.GoodsID = oMyDataReader["goods_id"].ToString();
					goodsChose.WarehouseID = mstrWarehouseID;
					goodsChose.WarehouseName = mstrWarehouseName;
					goodsChose.GoodsCode = oMyDataReader["goods_code"].ToString();
					goodsChose.GoodsName = oMyDataReader["goods_name"].ToString();

					if (gVar.SysPara.EnabledModel)
						goodsChose.Model = oMyDataReader["model"].ToString();

					if (gVar.SysPara.EnabledSpec)
						goodsChose.Spec = oMyDataReader["spec"].ToString();

					if (gVar.SysPara.EnabledBarcode)
						goodsChose.Barcode = oMyDataReader["barcode"].ToString();

					goodsChose.BatchID = null;
					goodsChose.BatchNo = null;
					goodsChose.EnabledBatchNo = false;

					// Batch tracking and batch ids are filled only when batch numbers are on
					// system-wide. A null batch_no leaves BatchID and BatchNo null.
					if (gVar.SysPara.EnabledBatchNo)
					{
						if (int.Parse(oMyDataReader["enabled_batch_no"].ToString()) == 1)
							goodsChose.EnabledBatchNo = true;

						if (!(oMyDataReader["batch_no"] is DBNull))
						{
							goodsChose.BatchID = oMyDataReader["batch_id"].ToString();
							goodsChose.BatchNo = oMyDataReader["batch_no"].ToString();
						}
					}

					if (gVar.SysPara.EnabledGoodsUDF)
					{
						if (!(oMyDataReader["goods_udf1"] is DBNull))
							goodsChose.UDF1 = oMyDataReader["goods_udf1"].ToString();

						if (!(oMyDataReader["goods_udf2"] is DBNull))
							goodsChose.UDF2 = oMyDataReader["goods_udf2"].ToString();

						if (!(oMyDataReader["goods_udf3"] is DBNull))
							goodsChose.UDF3 = oMyDataReader["goods_udf3"].ToString();

						if (!(oMyDataReader["goods_udf4"] is DBNull))
							goodsChose.UDF4 = oMyDataReader["goods_udf4"].ToString();

						if (!(oMyDataReader["goods_udf5"] is DBNull))
							goodsChose.UDF5 = oMyDataReader["goods_udf5"].ToString();
					}

					goodsChose.SmallUnitID = oMyDataReader["small_unit_id"].ToString();
					goodsChose.SmallUnitName = oMyDataReader["small_unit_name"].ToString();

					// Single-unit goods get rate 1 and no big unit, so any later multiplication by
					// the rate leaves values unchanged.
					if (int.Parse(oMyDataReader["enabled_double_units"].ToString()) == 0)
					{
						goodsChose.EnabledDoubleUnits = false;
						goodsChose.BigUnitID = null;
						goodsChose.BigUnitName = null;
						goodsChose.UnitConversionRate = 1;
					}
					else
					{
						goodsChose.EnabledDoubleUnits = true;
						goodsChose.BigUnitID = oMyDataReader["big_unit_id"].ToString();
						goodsChose.BigUnitName = oMyDataReader["big_unit_name"].ToString();
						goodsChose.UnitConversionRate = gFun.MyRound(decimal.Parse(oMyDataReader["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
					}

					// A stored unit_id equal to the goods' small unit marks a small-unit row; any
					// other id is shown with the big unit's name.
					goodsChose.UnitID = oMyDataReader["unit_id"].ToString();
					if (goodsChose.UnitID.Equals(goodsChose.SmallUnitID))
					{
						goodsChose.UnitName = goodsChose.SmallUnitName;
						goodsChose.UsingSmallUnit = true;
					}
					else
					{
						goodsChose.UnitName = goodsChose.BigUnitName;
						goodsChose.UsingSmallUnit = false;
					}

					decimal decUnitCost;
					// avg_unit_cost_su is rounded to UnitCostDP; qty, qty_inventory and
					// qty_stock_count are rounded to QtyDP.
					decUnitCost = gFun.MyRound(decimal.Parse(oMyDataReader["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
					strUnitCostOrAmount = gFun.MyRound(decimal.Parse(oMyDataReader["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
					goodsChose.Inventory = gFun.MyRound(decimal.Parse(oMyDataReader["qty_inventory"].ToString()), gVar.SysPara.QtyDP).ToString();
					goodsChose.QTYStockCount = gFun.MyRound(decimal.Parse(oMyDataReader["qty_stock_count"].ToString()), gVar.SysPara.QtyDP).ToString();
					goodsChose.QTY = strUnitCostOrAmount;

					// avg_unit_cost_su is per small unit; a big-unit row shows it times the rate, as
					// UpdateUnitCost does, and SaveDetail divides it back.
					goodsChose.UnitPrice = gFun.Thousands(goodsChose.UsingSmallUnit || goodsChose.UnitConversionRate == 0 ? decUnitCost : decimal.Parse(oMyDataReader["avg_unit_cost_su"].ToString()) * goodsChose.UnitConversionRate, gVar.SysPara.UnitCostDP);

					// Amount is the small-unit quantity times the small-unit cost, so it is the
					// same whichever unit the row shows. For example, -2 boxes at rate 12 stored
					// as -24 units at 1.5 gives -36.
					decimal decTemp = gFun.MyRound(decimal.Parse(oMyDataReader["qty_small_unit"].ToString()), gVar.SysPara.QtyDP);

					goodsChose.Amount = gFun.Thousands(decTemp * decUnitCost, gVar.SysPara.AmountDP);
					goodsChose.Remark = oMyDataReader["remark"].ToString();

					// View mode loads rows disabled, and the switch-unit icon appears only on
					// enabled double-unit rows.
					goodsChose.IsEnabled = !(mintOPType == gConst.OP_TYPE_VIEW);
					goodsChose.IsNewAdded = false;
					if (goodsChose.EnabledDoubleUnits && goodsChose.IsEnabled)
						goodsChose.IsVisibleForSwitchUnitIcon = true;
					else
						goodsChose.IsVisibleForSwitchUnitIcon = false;

					CurrencyClass.SetCurrencyToGoodsObject(gConst.DOC_CATEGORY_INVENTORY, goodsChose, gVar.PrimaryCurrency);
					mcolGoodsChose.Add(goodsChose);

				}

				sysFun.UpdateAllRowNo(mcolGoodsChose);

				SetVisibleBatchNo();

				mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

				// The reader is closed here so the later steps can use the shared connection;
				// finally closes it again if an exception skipped this.
				if (oMyDataReader != null)
				{
					if (!oMyDataReader.IsClosed)
						oMyDataReader.Close();

					oMyDataReader = null;
				}

				// Only edit mode recomputes QTY from counted minus inventory; view mode shows the
				// stored value.
				if (mintOPType == gConst.OP_TYPE_EDIT)
					UpdateQty(false);

				UpdateTotal();

				ShowPage(gConst.FIRST_PAGE);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if (oMyDataReader != null)
				{
					if (!oMyDataReader.IsClosed)
						oMyDataReader.Close();

					oMyDataReader = null;
				}
			}

		}

		/// <summary>
		/// Reads the stock_count header by row_id and fills the voucher number, warehouse,
		/// deadline, description and stored totals. It writes the static warehouse fields and sets
		/// mdtDeadline and mdtOldDeadline to the same value, so a freshly loaded document starts
		/// with no date change. When no row matches, the fields keep their previous values.
		/// </summary>
		private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
		{
			string strSQL;
			string strWarehouseID;
			string strWarehouseName = null;

			MySql.Data.MySqlClient.MySqlDataReader oMyDataReader = null;

			try
			{

				if (blnNeedCloseCnn)
					MysqlClass.CloseCnn(false);

				// The voucher date is formatted in SQL as 'yyyy-mm-dd hh:mm:ss' text and parsed
				// back with Convert.ToDateTime.
				strSQL = "select stock_count.*,warehouse.warehouse_name  ,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s')  as voucher_date_new " +
				        " from stock_count " +
						" left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id " +
						" where row_id=@row_id";

				var cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
				cmd.Parameters.AddWithValue("@row_id", strID);

				oMyDataReader = cmd.ExecuteReader();


				if (oMyDataReader.Read())
				{
					txtVoucherNo.Text = oMyDataReader["voucher_no"].ToString();
					// 存儲在静态变量
					strWarehouseID = oMyDataReader["warehouse_id"].ToString();
					// LoadDetail copies these static values into each row, which is why
					// ReceiveData loads the header first.
					strWarehouseName = oMyDataReader["warehouse_name"].ToString();
					mstrWarehouseID = strWarehouseID;
					mstrWarehouseName = strWarehouseName;
					txtWarehouse.Text = strWarehouseName;

					mdtDeadline = Convert.ToDateTime(oMyDataReader["voucher_date_new"]);
					mdtOldDeadline = mdtDeadline;

					ShowDeadline(mdtDeadline);
					txtDesc.Text = oMyDataReader["description"].ToString();
					txtTotalInventory.Text = gFun.Thousands(decimal.Parse(oMyDataReader["total_inventory"].ToString()), gVar.SysPara.QtyDP);
					txtTotalActualQty.Text = gFun.Thousands(decimal.Parse(oMyDataReader["total_count"].ToString()), gVar.SysPara.QtyDP);
					txtTotalQtyOfPL.Text = gFun.Thousands(decimal.Parse(oMyDataReader["total_qty"].ToString()), gVar.SysPara.QtyDP);
				}

				if (oMyDataReader != null)
				{
					if (!oMyDataReader.IsClosed)
						oMyDataReader.Close();

					oMyDataReader = null;
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if (oMyDataReader != null)
				{
					if (!oMyDataReader.IsClosed)
						oMyDataReader.Close();

					oMyDataReader = null;
				}
			}

		}

		private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		public int GetTotalSelectedGoods()
		{
			return sysFun.GetTotalRows(mcolGoodsChose);
		}

		/// <summary>
		/// Adds each DataSet row whose goods_id is not yet in the list through
		/// sysFun.AddItemFromDataSet. With the import message id, a goods id already present
		/// instead has its counted quantity replaced by the row's actual_qty. Either change sets
		/// mblnNeedUpdateInventoryAndCost so the caller recalculates once afterwards. A failed add
		/// returns false at once, before row numbers and the page are refreshed.
		/// </summary>
		public bool AddInBatch(DataSet oDS, int intMsgID = gConst.MSG_ID_INVENTORY_ADJUSTMENT)
		{
			bool blnHasException = false;

			try
			{
				// idSet holds only the ids present before the loop and is not updated as rows are
				// added, so a goods_id repeated within the DataSet is passed to AddItemFromDataSet
				// each time.
				HashSet<int> idSet = new HashSet<int>(
					mcolGoodsChose
						.Where(x => !string.IsNullOrEmpty(x.GoodsID))
						.Select(x => int.Parse(x.GoodsID))
				);

				for (int k = 0; k < oDS.Tables[0].Rows.Count; k++)
				{
					var intGoodsID = int.Parse(oDS.Tables[0].Rows[k]["goods_id"].ToString());
					if (!idSet.Contains(intGoodsID))
					{
						if (!sysFun.AddItemFromDataSet(intMsgID, oDS, k, mcolGoodsChose, ref mintSN))
							return false;

						if (mblnNeedUpdateInventoryAndCost == false)
							mblnNeedUpdateInventoryAndCost = true;

					}
					else if (intMsgID == gConst.MSG_ID_INVENTORY_ADJUSTMENT_IMPORT)
					{
						// The first row with that goods id gets the imported counted quantity as
						// raw text from the DataSet.
						var goodsItem = mcolGoodsChose.FirstOrDefault(x => int.Parse(x.GoodsID) == intGoodsID);
						if (goodsItem != null)
						{
							goodsItem.QTYStockCount = oDS.Tables[0].Rows[k]["actual_qty"].ToString();
							if (mblnNeedUpdateInventoryAndCost == false)
								mblnNeedUpdateInventoryAndCost = true;
						}
					}
				}

				sysFun.UpdateAllRowNo(mcolGoodsChose);

				txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();

				// The grid goes back to page 1 after a batch add.
				ShowPage(gConst.FIRST_PAGE);

			}
			catch (Exception ex)
			{
				blnHasException = true;
				MessageBox.Show(ex.Message);
			}
			return !blnHasException;
		}


		/// <summary>
		/// Add the selected goods (after return) to table data grid for display in UI
		/// </summary>
		/// <param name="strGoodsID"></param>
		public bool AddToCart(bool blnFromSelectWindows, string strGoodsID, bool blnIsFromPopup = false, int intSNPopup = -1, GS1Class oGS1 = null)
		{
			// Adds one goods item by id. If the goods id is already in the list, a message is
			// shown and false is returned. From the search popup, the row with SN mintSNPopup is
			// replaced instead of a new one being added. Rows added from the select window only
			// set mblnNeedUpdateInventoryAndCost for one later update; other sources recompute
			// inventory, cost and profit-or-loss for this goods at once. Apart from the duplicate
			// check and exceptions, the method returns true.
			int i;
			int intIndex = -1;
			int intCurGoodsID;

			bool blnAdded = false;

			try
			{
				// check if goods is already added to grid; if so, skip it
				intCurGoodsID = int.Parse(strGoodsID);

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null) continue;

					if (int.Parse(mcolGoodsChose[i].GoodsID) == intCurGoodsID)
					{

						MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
						return false;
					}
				}

				if (blnIsFromPopup && mintSNPopup >= 0)
				{
					// The row to replace is found from the mintSNPopup field, which is set when a
					// goods-name box gets focus, not from the intSNPopup argument.
					intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());

					// In edit mode a saved row replaced from the popup is recorded for deletion
					// on save, like a removed row.
					if (intIndex >= 0 && mintOPType == gConst.OP_TYPE_EDIT && !string.IsNullOrEmpty(mcolGoodsChose[intIndex].DetailID))
						mcolGoodsRemove.Add(mcolGoodsChose[intIndex]);
				}

				blnAdded = sysFun.AddItemToListFromDB(gConst.MSG_ID_INVENTORY_ADJUSTMENT, mcolGoodsChose, strGoodsID, ref mintSN, null, gVar.PrimaryCurrency, grd, "0", true, false, blnIsFromPopup, intIndex, 1, false, 1, oGS1, 0);

				if (blnAdded)
				{
					txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
				}

				if (blnFromSelectWindows)
				{
					if (blnAdded && mblnNeedUpdateInventoryAndCost == false) mblnNeedUpdateInventoryAndCost = true;
				}
				else
				{
					if (blnAdded)
					{
						sysFun.UpdateAllRowNo(mcolGoodsChose);
						// Recomputes only this goods: inventory, cost and profit-or-loss, using
						// the single-goods path chosen by the last two arguments.
						UpdateInventoryAndCost(true, true, true, false, false, true, int.Parse(strGoodsID));
						SetVisibleBatchNo();

						// The recalculate-inventory button is shown once the list has rows.
						if (btnReCalculateInventory.Visibility != Visibility.Visible)
						{
							if (mcolGoodsChose.Count > 0) btnReCalculateInventory.Visibility = Visibility.Visible;
						}
					}
				}

				// A popup replacement stays on the current page; other adds jump to the last page.
				if (blnIsFromPopup)
					ShowPage(gConst.CURRENT_PAGE);
				else
					ShowPage(gConst.LAST_PAGE);

				blnAdded = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return blnAdded;
		}

		/// <summary>
		/// Shows the batch column only when batch numbers are on system-wide and at least one real
		/// row has batch tracking enabled.
		/// </summary>
		void SetVisibleBatchNo()
		{
			try
			{
				if (gVar.SysPara.EnabledBatchNo)
				{
					// 检查是否存在该商品已表示批号的商品，有则全部进行显示
					bool blnExists = false;

					for (int i = 0; i < mcolGoodsChose.Count; i++)
					{
						if (mcolGoodsChose[i].GoodsID == null)
							continue;
						else
						{
							if (mcolGoodsChose[i].EnabledBatchNo)
							{
								blnExists = true;
								break;
							}
						}
					}

					if (blnExists)
						grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible; // 批號
					else
						grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed; // 批號
				}
				else
					grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed; // 批號
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// After the first save of a new document, retitles this screen's tab in the main window
		/// and reloads the document in edit mode from mstrID, so later saves update the record
		/// instead of inserting a new one.
		/// </summary>
		private void ChangeFromAddToEdit()
		{
			try
			{
				MainWindow oMain;
				string strHeader;

				oMain = (MainWindow)Window.GetWindow(this);

				strHeader = gFun.ReadTextFromLanguage("10513");

				oMain.TabIsOpened(gConst.MSG_ID_INVENTORY_ADJUSTMENT).Header = strHeader;

				ReceiveData(gConst.OP_TYPE_EDIT, mstrID, false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Empties the list, leaving one blank placeholder row, and zeroes the shown totals and
		/// description. mintSN is reset after the blank row was created with the previous counter.
		/// </summary>
		void ClearData()
		{
			try
			{
				mcolGoodsChose.Clear();

				sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows, 1, false);

				txtTotalRows.Text = "0";
				txtTotalActualQty.Text = "0";
				txtTotalQtyOfPL.Text = "0";
				txtTotalAmount.Text = "0";
				txtDesc.Text = "";
				mintSN = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Sums inventory, counted quantity, profit-or-loss quantity and amount over real rows,
		/// skipping null or blank fields. decimal.Parse accepts group separators by default, so
		/// values already formatted like "1,234.50" still add up. The sums are formatted back with
		/// QtyDP or AmountDP, and the currency symbol is refreshed.
		/// </summary>
		void UpdateTotal()
		{
			try
			{
				decimal dcmTotalQTYStockCount = 0;
				decimal dcmTotalQTY = 0;
				decimal dcmTotalAmount = 0;
				decimal dcmTotalInventory = 0;

				string strInventory;
				string strQTYStockCount;
				string strQTY;
				string strAmount;

				for (int i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					strInventory = mcolGoodsChose[i].Inventory;
					if (strInventory != null && strInventory.Trim().Length > 0)
						dcmTotalInventory += decimal.Parse(strInventory);

					strQTYStockCount = mcolGoodsChose[i].QTYStockCount;
					if (strQTYStockCount != null && strQTYStockCount.Trim().Length > 0)
						dcmTotalQTYStockCount += decimal.Parse(strQTYStockCount);

					strQTY = mcolGoodsChose[i].QTY;
					if (strQTY != null && strQTY.Trim().Length > 0)
						dcmTotalQTY += decimal.Parse(strQTY);

					strAmount = mcolGoodsChose[i].Amount;
					if (strAmount != null && strAmount.Trim().Length > 0)
						dcmTotalAmount += decimal.Parse(strAmount);

				}

				txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
				txtTotalInventory.Text = gFun.Thousands(dcmTotalInventory, gVar.SysPara.QtyDP).ToString();
				txtTotalActualQty.Text = gFun.Thousands(dcmTotalQTYStockCount, gVar.SysPara.QtyDP).ToString();
				txtTotalQtyOfPL.Text = gFun.Thousands(dcmTotalQTY, gVar.SysPara.QtyDP).ToString();
				txtCodeAndSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
				txtTotalAmount.Text = gFun.Thousands(dcmTotalAmount, gVar.SysPara.AmountDP).ToString();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Checks only that a warehouse and a deadline have been chosen, by looking at their text
		/// boxes. Callers open SelectDeadlineWarehouse when this fails.
		/// </summary>
		bool IsValid()
		{
			
			bool blnIsValid = false;
			
			try
			{
				
				if (txtWarehouse.Text.Length <= 0)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
					return false;
				}

				if (txtDeadline.Text.Length <= 0)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("10981"));
					return false;
				}


				blnIsValid = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return blnIsValid;
		}

		/// <summary>
		/// Needs a warehouse and deadline first. It opens the goods selection dialog modally with
		/// the current row count, keywords and warehouse id. After the dialog closes, one update
		/// fills inventory and cost for rows still missing them, if any rows were added. The select
		/// button is disabled meanwhile and re-enabled in finally.
		/// </summary>
		void SelectGoods(string strKeywords = null)
		{
			string strWarehouseID = null;

			try
			{
				if (!IsValid())
				{
					SelectDeadlineWarehouse();
					return;
				}

				btnSelectGoods.IsEnabled = false;

				// The flag is cleared before the dialog opens, so only additions made during this
				// dialog trigger the update below.
				mblnNeedUpdateInventoryAndCost = false;

				strWarehouseID = mstrWarehouseID;

				int intCurRows = 0;

				if (txtTotalRows.Text.Length > 0)
					intCurRows = int.Parse(txtTotalRows.Text);

				SelectGoodsWindow oWin = new SelectGoodsWindow();
				oWin.Owner = (MainWindow)Window.GetWindow(this);

				oWin.ReceiveData(this, gConst.MSG_ID_INVENTORY_ADJUSTMENT, intCurRows, strKeywords, strWarehouseID, null, null, 0);

				oWin.ShowDialog();


				if (mblnNeedUpdateInventoryAndCost)
				{
					// The reupdate arguments default to false, so rows that already have inventory
					// and cost keep them.
					UpdateInventoryAndCost(true, true);
					mblnNeedUpdateInventoryAndCost = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				btnSelectGoods.IsEnabled = true;
			}
		}


		private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
		{
			SelectGoods(txtKeywords.Text.Trim());
		}

		/// <summary>
		/// Sets each row's warehouse to the document's and its QTY to counted minus inventory,
		/// rounded to QtyDP; for example, counted 8 against inventory 10 gives -2. Rows with a
		/// missing or non-decimal value are skipped. With blnSpecifyGoods, only the first row with
		/// strGoodsID is handled. Nothing happens in view mode.
		/// </summary>
		void UpdateQty(bool blnSpecifyGoods, string strGoodsID = null)
		{

			string strDocQTY;
			string strQTYStockCount;
			decimal decQTY;

			try
			{

				if (mintOPType == gConst.OP_TYPE_VIEW) return;

				for (int i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					if (blnSpecifyGoods)
					{
						if (!mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
							continue;
					}

					mcolGoodsChose[i].WarehouseID = mstrWarehouseID;
					mcolGoodsChose[i].WarehouseName = mstrWarehouseName;
					strDocQTY = mcolGoodsChose[i].Inventory;
					strQTYStockCount = mcolGoodsChose[i].QTYStockCount;

					if (strDocQTY == null || strQTYStockCount == null || (!gFun.IsDecimal(strDocQTY)) || (!gFun.IsDecimal(strQTYStockCount)))
					{
						if (blnSpecifyGoods)
							break;
						else
							continue;
					}

					decQTY = gFun.MyRound(decimal.Parse(strQTYStockCount) - decimal.Parse(strDocQTY), gVar.SysPara.QtyDP);

					mcolGoodsChose[i].QTY = decQTY.ToString();

					if (blnSpecifyGoods)
						break;
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Fills Inventory and InventorySmallUnit from InventoryClass.GetInventoryQtySuDataTable
		/// for the document's warehouse. In single-goods mode only that goods is queried. Otherwise
		/// the query covers rows with no inventory yet, or every row when
		/// blnReupdateInventoryIfExist is true. It returns true when blnNeedUpdateInventory is
		/// false or nothing needs querying, and false only after an exception.
		/// </summary>
		bool UpdateInventory(string strDeadline,
			bool blnNeedUpdateInventory,
			bool blnReupdateInventoryIfExist,
			bool blnSpecifyGoods = false,
			int intSpecifyGoodsID = -1)
		{

			int i;
			int j;
			int intGoodsID;
			bool blnNeedUpdate;

			bool blnHasBatchInCondition = false;
			bool blnResult = false;

			string strConditionGoodsID = "";
			string strConditionStockIoID = "";
			string strConditionBatchID = "";
			string strCondition;
			string strConditionBeforeDeadline;


			DataTable oTable = null;

			try
			{
				if (blnNeedUpdateInventory)
				{

					// When any row carries a batch number, every queried row gets its own
					// condition: batch rows match goods and batch, and other rows match goods
					// only. In single-goods mode this is decided from the targeted row alone,
					// further down.
					blnHasBatchInCondition = false;
					if (gVar.SysPara.EnabledBatchNo && !blnSpecifyGoods)
					{
						for (i = 0; i < mcolGoodsChose.Count; i++)
						{
							if (mcolGoodsChose[i].GoodsID == null) continue;

							if (mcolGoodsChose[i].EnabledBatchNo && mcolGoodsChose[i].BatchNo != null)
							{
								blnHasBatchInCondition = true;
								break;
							}
						}
					}


					for (i = 0; i < mcolGoodsChose.Count; i++)
					{
						if (mcolGoodsChose[i].GoodsID == null)
							continue;

						blnNeedUpdate = false;

						if (blnSpecifyGoods)
						{
							if (int.Parse(mcolGoodsChose[i].GoodsID) == intSpecifyGoodsID)
							{
								blnNeedUpdate = true;

								if (mcolGoodsChose[i].EnabledBatchNo && mcolGoodsChose[i].BatchNo != null)
									blnHasBatchInCondition = true;
							}
						}
						else
						{
							// The single | evaluates both operands; the result is the same as with
							// ||.
							if ((mcolGoodsChose[i].Inventory == null || (!(mcolGoodsChose[i].Inventory.Length > 0))) | blnReupdateInventoryIfExist)
								blnNeedUpdate = true;
						}

						if (blnNeedUpdate)
						{
							if (strConditionGoodsID.Length > 0)
								strConditionGoodsID += ",";

							// For example, row 3 with batch 9 and row 7 without a batch give the
							// goods list "(3,7)" and the batch condition "(goods_id=3 and
							// batch_id=9) or (goods_id=7)". That condition is later wrapped as "
							// and (...)".
							strConditionGoodsID += mcolGoodsChose[i].GoodsID;

							// Row ids of saved rows are collected so the before-deadline condition
							// leaves this document's own stock_io rows out.
							if (mcolGoodsChose[i].DetailID != null)
							{
								if (strConditionStockIoID.Length > 0)
									strConditionStockIoID += ",";

								strConditionStockIoID += mcolGoodsChose[i].DetailID;
							}

							if (blnHasBatchInCondition && mcolGoodsChose[i].EnabledBatchNo && mcolGoodsChose[i].BatchNo != null)
							{
								if (strConditionBatchID.Length > 0)
									strConditionBatchID += " or ";

								// A batch number with no id yet is resolved through
								// sysFun.GetBatchID from goods id and batch number, and the id is
								// stored on the row.
								if (mcolGoodsChose[i].BatchID == null)
								{
									// 通過單號和批號進行定位
									mcolGoodsChose[i].BatchID = sysFun.GetBatchID(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].BatchNo);
								}

								strConditionBatchID = strConditionBatchID + "(goods_id=" + mcolGoodsChose[i].GoodsID + " and batch_id=" + mcolGoodsChose[i].BatchID + ")";
							}
							else if (blnHasBatchInCondition)
							{
								if (strConditionBatchID.Length > 0)
									strConditionBatchID += " or ";

								strConditionBatchID = strConditionBatchID + "(goods_id=" + mcolGoodsChose[i].GoodsID + ")";
							}
						}
					}

					if (strConditionGoodsID.Length > 0)
						strConditionGoodsID = "(" + strConditionGoodsID + ")";

					if (strConditionStockIoID.Length > 0)
						strConditionStockIoID = "(" + strConditionStockIoID + ")";

					if (strConditionGoodsID.Length > 0)
					{
						if (strConditionBatchID.Length > 0)
							strConditionBatchID = " and (" + strConditionBatchID + ")";

						strCondition = strConditionBatchID;

						// Adds voucher_date <= deadline to the batch filter, and excludes this
						// document's own stock_io rows when any are saved.
						strConditionBeforeDeadline = strConditionBatchID + " and voucher_date<=" + gFun.SngQuote(strDeadline);

						if (strConditionStockIoID.Length > 0)
							strConditionBeforeDeadline = strConditionBeforeDeadline + " and stock_io.row_id not in " + strConditionStockIoID;

						oTable = InventoryClass.GetInventoryQtySuDataTable(mstrWarehouseID, strConditionGoodsID, null, strCondition, strConditionBeforeDeadline, null, null, null, "1");

						if (oTable.Rows.Count > 0)
						{
							for (i = 0; i < oTable.Rows.Count; i++)
							{
								intGoodsID = int.Parse(oTable.Rows[i]["goods_id"].ToString());

								for (j = 0; j < mcolGoodsChose.Count; j++)
								{
									if (mcolGoodsChose[j].GoodsID == null) continue;


									if (int.Parse(mcolGoodsChose[j].GoodsID) == intGoodsID)
									{
										// The raw small-unit quantity is kept in
										// InventorySmallUnit, and the shown Inventory is formatted
										// in the row's current unit. Only the first row with each
										// goods id is updated.
										var qtySu = decimal.Parse(oTable.Rows[i]["inventory_qty_su"].ToString());
										mcolGoodsChose[j].InventorySmallUnit = qtySu.ToString();

										if (mcolGoodsChose[j].UsingSmallUnit == true)
										{
											// select the small unit
											mcolGoodsChose[j].Inventory = gFun.Thousands(qtySu, gVar.SysPara.QtyDP);
										}
										else
										{
											// select the big unit
											mcolGoodsChose[j].Inventory = InventoryClass.ConvertToLargeUnit(qtySu,
												mcolGoodsChose[j].UnitConversionRate, mcolGoodsChose[j].SmallUnitName, mcolGoodsChose[j].BigUnitName);
										}

										break;
									}
								}
							}
						}

					}

				}

				blnResult = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return blnResult;
		}

		/// <summary>
		/// Returns true without work when blnNeedUpdateCost is false or no row qualifies. Otherwise
		/// it runs CostClass.CaculateAllCost for the selected goods and reads each goods'
		/// avg_unit_cost_su from its latest stock_io row dated on or before the deadline. Big-unit
		/// rows show that cost times the conversion rate, and a missing cost comes from
		/// GetInitialCostOrPurchasePrice. Rows with counted quantity, inventory and price also get
		/// QTY and Amount, and the progress bar moves unless a single goods is targeted.
		/// </summary>
		bool UpdateUnitCost(string strDeadline,
			bool blnNeedUpdateCost,
			bool blnReupdateCostIfExist,
			bool blnSpecifyGoods = false,
			int intSpecifyGoodsID = -1)
		{

			int i;
			int j;
			int intGoodsID;
			bool blnNeedUpdate;
			bool blnResult = false;

			string strGoodsID;
			string strConditionGoodsID = "";
			string strAvgUnitCostSU;

			bool blnExists;
			bool blnHasSpecifyGoods = false;

			DataTable oTable = null;

			try
			{

				if (!blnNeedUpdateCost)
				{
					return true;
				}

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{

					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					blnNeedUpdate = false;

					if (blnSpecifyGoods)
					{
						if (int.Parse(mcolGoodsChose[i].GoodsID) == intSpecifyGoodsID)
						{
							blnNeedUpdate = true;
						}
					}
					else
					{
						// Rows qualify the same way as in UpdateInventory: no price yet, or every
						// row when blnReupdateCostIfExist is true.
						if ((mcolGoodsChose[i].UnitPrice == null || (!(mcolGoodsChose[i].UnitPrice.Length > 0))) | blnReupdateCostIfExist)
							blnNeedUpdate = true;
					}

					if (blnNeedUpdate)
					{

						if (strConditionGoodsID.Length > 0)
							strConditionGoodsID += ",";

						strConditionGoodsID += mcolGoodsChose[i].GoodsID;

						// In single-goods mode the list holds only the first matching id.
						if (blnSpecifyGoods) break;
					}
				}

				if (strConditionGoodsID.Length <= 0)
					return true;

				strConditionGoodsID = "(" + strConditionGoodsID + ")";

				// 均价计算
				blnResult = CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_ADJUSTMENT, this, true, strConditionGoodsID, null);
				// A false result from CostClass.CaculateAllCost ends the update, and the caller
				// stops as well.
				if (!blnResult)
					return false;


				//最大日期单价
				oTable = MysqlClass.GetDataTable("select s.goods_id,s.voucher_date as latest_date,s.avg_unit_cost_su from stock_io s " +
									" inner join (select goods_id,max(voucher_date) as latest_date from stock_io " +
									" where owner_id=" + gVar.gstrOwnerID +
									" and goods_id in " + strConditionGoodsID +
									" and voucher_date<=" + gFun.SngQuote(strDeadline) +
									" group by goods_id) m on m.goods_id=s.goods_id and m.latest_date=s.voucher_date " +
									" where s.owner_id=" + gVar.gstrOwnerID +
									" order by s.goods_id,s.row_id desc "
				);

				// First pass over the returned rows. When a goods has several rows on its latest
				// date, each one overwrites the price in turn; the second pass below settles the
				// final value.
				for (i = 0; i < oTable.Rows.Count; i++)
				{
					intGoodsID = int.Parse(oTable.Rows[i]["goods_id"].ToString());
					strGoodsID = intGoodsID.ToString();

					blnExists = false;

					for (j = 0; j < mcolGoodsChose.Count; j++)
					{
						if (mcolGoodsChose[j].GoodsID == null) continue;

						if (int.Parse(mcolGoodsChose[j].GoodsID) == intGoodsID)
						{
							blnExists = true;

							decimal decTemp = 0;
							strAvgUnitCostSU = oTable.Rows[i]["avg_unit_cost_su"].ToString();

							if (strAvgUnitCostSU == null || strAvgUnitCostSU.Length <= 0)
							{
								decTemp = GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
							}
							else
							{
								if (mcolGoodsChose[j].UsingSmallUnit == true)
								{
									// A small-unit row uses the stored small-unit cost as it is; a
									// big-unit row at rate 12 with cost 1.5 shows 18.
									decTemp = decimal.Parse(strAvgUnitCostSU);
								}
								else
								{
									decTemp = decimal.Parse(strAvgUnitCostSU) * mcolGoodsChose[j].UnitConversionRate;
								}
							}

							mcolGoodsChose[j].UnitPrice = gFun.Thousands(decTemp, gVar.SysPara.UnitCostDP);

							break;
						}
					}

					if (!blnExists)
					{
						//如没有该商品的加权均价
						//通过初始成本或采购价录入成本
						mcolGoodsChose[j].UnitPrice = GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID).ToString();
					}

					if (mcolGoodsChose[j].QTYStockCount != null &&
						mcolGoodsChose[j].QTYStockCount.Length > 0 &&
						mcolGoodsChose[j].Inventory != null &&
						mcolGoodsChose[j].Inventory.Length > 0 &&
						mcolGoodsChose[j].UnitPrice != null &&
						mcolGoodsChose[j].UnitPrice.Length > 0)
					{

						if (mblnNeedEndThread) return false;

						// QTY is recomputed here because Inventory may have just changed; the
						// amount is QTY times the shown unit price.
						mcolGoodsChose[j].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[j].QTYStockCount) - decimal.Parse(mcolGoodsChose[j].Inventory), gVar.SysPara.QtyDP).ToString();

						decimal decTemp;
						decTemp = decimal.Parse(mcolGoodsChose[j].UnitPrice);
						mcolGoodsChose[j].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[j].QTY) * decTemp, gVar.SysPara.AmountDP);
					}

					if (blnSpecifyGoods == false)
					{
						double dblProgress;
						// The integer division happens before the conversion: item 3 of 8 gives
						// 300 / 8 = 37, shown as 37.
						dblProgress = Convert.ToDouble((j + 1) * 100 / mcolGoodsChose.Count);
						ShowProgressBar(dblProgress);
					}

					if (blnSpecifyGoods && blnHasSpecifyGoods) break;

					if (mblnNeedEndThread) return false;
				}

				// update the remainings that have qty, but not in the spec initailly sent
				for (j = 0; j < mcolGoodsChose.Count; j++)
				{
					// This second pass visits every real row, or only the targeted goods, and
					// takes the first matching query row, which has the highest row_id on the
					// latest date. Goods with no stock_io row up to the deadline get their initial
					// cost or purchase price here.
					if (mcolGoodsChose[j].GoodsID == null) continue;

					blnNeedUpdate = false;

					strGoodsID = mcolGoodsChose[j].GoodsID;
					intGoodsID = int.Parse(strGoodsID);

					if (blnSpecifyGoods)
					{
						if (intGoodsID == intSpecifyGoodsID)
						{
							blnHasSpecifyGoods = true;
							blnNeedUpdate = true;
						}
					}
					else
						blnNeedUpdate = true;

					if (blnNeedUpdate)
					{
						blnExists = false;

						for (i = 0; i < oTable.Rows.Count; i++)
						{
							if (int.Parse(oTable.Rows[i]["goods_id"].ToString()) == intGoodsID)
							{
								blnExists = true;

								decimal decTemp = 0;
								strAvgUnitCostSU = oTable.Rows[i]["avg_unit_cost_su"].ToString();

								if (strAvgUnitCostSU == null || strAvgUnitCostSU.Length <= 0)
								{
									decTemp = GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID);
								}
								else
								{
									if (mcolGoodsChose[j].UsingSmallUnit == true)
									{
										decTemp = decimal.Parse(strAvgUnitCostSU);
									}
									else
									{
										decTemp = decimal.Parse(strAvgUnitCostSU) * mcolGoodsChose[j].UnitConversionRate;
									}
								}

								mcolGoodsChose[j].UnitPrice = gFun.Thousands(decTemp, gVar.SysPara.UnitCostDP);

								break;
							}
						}

						if (!blnExists)
						{
							//如没有该商品的加权均价
							//通过初始成本或采购价录入成本
							mcolGoodsChose[j].UnitPrice = GetInitialCostOrPurchasePrice(strGoodsID, mstrWarehouseID).ToString();
						}

						if (mcolGoodsChose[j].QTYStockCount != null &&
							mcolGoodsChose[j].QTYStockCount.Length > 0 &&
							mcolGoodsChose[j].Inventory != null &&
							mcolGoodsChose[j].Inventory.Length > 0 &&
							mcolGoodsChose[j].UnitPrice != null &&
							mcolGoodsChose[j].UnitPrice.Length > 0)
						{

							if (mblnNeedEndThread) return false;

							mcolGoodsChose[j].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[j].QTYStockCount) - decimal.Parse(mcolGoodsChose[j].Inventory), gVar.SysPara.QtyDP).ToString();

							decimal decTemp;
							decTemp = decimal.Parse(mcolGoodsChose[j].UnitPrice);
							mcolGoodsChose[j].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[j].QTY) * decTemp, gVar.SysPara.AmountDP);
						}
					}

					if (blnSpecifyGoods == false)
					{
						double dblProgress;
						dblProgress = Convert.ToDouble((j + 1) * 100 / mcolGoodsChose.Count);
						ShowProgressBar(dblProgress);
					}

					// Once the targeted goods has been handled, the loop ends.
					if (blnSpecifyGoods && blnHasSpecifyGoods) break;

					if (mblnNeedEndThread) return false;
				}

				blnResult = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return blnResult;
		}

		/// <summary>
		/// Recomputes QTY as counted minus inventory and Amount as QTY times UnitPrice for every
		/// real row, or only the first row of the targeted goods, leaving unit cost as it is. Rows
		/// missing counted quantity or inventory keep their values. It returns false early when
		/// mblnNeedEndThread is set.
		/// </summary>
		bool UpdateProfitLoss(bool blnNeedUpdateProfitLoss,
			bool blnSpecifyGoods = false,
			int intSpecifyGoodsID = -1)
		{
			int i;
			bool blnResult = false;

			bool blnNeedUpdate;
			decimal decTemp;

			try
			{
				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					if (blnSpecifyGoods)
					{
						if (int.Parse(mcolGoodsChose[i].GoodsID) == intSpecifyGoodsID)
							blnNeedUpdate = true;
						else
							blnNeedUpdate = false;
					}
					else
						blnNeedUpdate = true;

					if (blnNeedUpdate)
					{

						if (mcolGoodsChose[i].QTYStockCount != null && mcolGoodsChose[i].QTYStockCount.Length > 0 && mcolGoodsChose[i].Inventory != null && mcolGoodsChose[i].Inventory.Length > 0)
						{
							mcolGoodsChose[i].QTY = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].QTYStockCount) - decimal.Parse(mcolGoodsChose[i].Inventory), gVar.SysPara.QtyDP).ToString();
							// A price formatted like "1,200.00" still parses, because
							// decimal.Parse accepts group separators by default.
							decTemp = decimal.Parse(mcolGoodsChose[i].UnitPrice);
							mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].QTY) * decTemp, gVar.SysPara.AmountDP);
						}

						if (blnSpecifyGoods) break;
					}

					if (mblnNeedEndThread) return false;
				}

				blnResult = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return blnResult;

		}

		/// <summary>
		/// Central recalculation. Inventory runs first because the cost step's QTY uses Inventory.
		/// Then either unit cost runs, which also recomputes QTY and Amount, or, when cost is not
		/// requested, profit-or-loss runs alone. In view mode, with no warehouse or with an empty
		/// list, it returns false without work. For a single goods the progress bar and page
		/// refresh are skipped; totals are refreshed on every successful run.
		/// </summary>
		bool UpdateInventoryAndCost(bool blnNeedUpdateInventory,
									bool blnNeedUpdateCost,
									bool blnNeedUpdateProfitLoss = true,
									bool blnReupdateInventoryIfExist = false,
									bool blnReupdateCostIfExist = false,
									bool blnSpecifyGoods = false,
									int intSpecifyGoodsID = -1)
		{

			string strDeadline = null;
			bool blnResult = false;

			try
			{
				if (mintOPType == gConst.OP_TYPE_VIEW) return false;

				if (mstrWarehouseID == null || mstrWarehouseID.Length <= 0)
					return false;

				if (mcolGoodsChose.Count == 0)
					return false;

				if (blnSpecifyGoods == false)
				{
					progressBar.Visibility = Visibility.Visible;
					ShowProgressBar(0);
				}

				Mouse.OverrideCursor = Cursors.Wait;

				// The deadline is formatted once and passed to both the inventory and cost
				// queries.
				strDeadline = gFun.FormatDateTime(mdtDeadline, false, false);

				if (!UpdateInventory(strDeadline,
					blnNeedUpdateInventory,
					blnReupdateInventoryIfExist,
					blnSpecifyGoods,
					intSpecifyGoodsID
					))
					return false;

				if (blnNeedUpdateCost)
				{
					if (!UpdateUnitCost(strDeadline,
						blnNeedUpdateCost,
						blnReupdateCostIfExist,
						blnSpecifyGoods,
						intSpecifyGoodsID
						))
						return false;
				}
				else if (blnNeedUpdateProfitLoss)
				{
					if (!UpdateProfitLoss(blnNeedUpdateProfitLoss,
						blnSpecifyGoods,
						intSpecifyGoodsID
						))
						return false;
				}

				if (!blnSpecifyGoods)
					ShowPage(gConst.CURRENT_PAGE);

				UpdateTotal();

				blnResult = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				// The cursor is always restored, but the progress bar is hidden only after
				// success, so a failed run leaves it visible.
				Mouse.OverrideCursor = null;

				if (blnResult) progressBar.Visibility = Visibility.Hidden;
			}

			return blnResult;
		}

		//根据传入的商品ID获取初始成本
		private decimal GetInitialCostOrPurchasePrice(string strGoodsID, string strWarehouseID)
		{
			// Returns the goods' initial unit cost from goods_initial, and falls back to
			// purchase_price when there is no initial cost or it is 0. Both are rounded to
			// UnitCostDP. Unknown goods or a failed query give 0.
			decimal decUnitCostSU = 0;

			MySql.Data.MySqlClient.MySqlDataReader oMyDataReader = null;

			try
			{
				var cmd = new MySql.Data.MySqlClient.MySqlCommand("select goods.purchase_price, goods_initial.initial_unit_cost " +
									" from goods " +
									" left join goods_initial on goods_initial.goods_id=goods.goods_id" +
									" where goods.owner_id= @owner_id and goods.goods_id=@goods_id", MysqlClass.Connection)
				{ CommandTimeout = gConst.TIMEOUT_CMD };
				cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
				cmd.Parameters.AddWithValue("@goods_id", strGoodsID);

				oMyDataReader = cmd.ExecuteReader();

				if (oMyDataReader.Read())
				{
					if (!(oMyDataReader["initial_unit_cost"] is DBNull))
					{
						decUnitCostSU = gFun.MyRound(decimal.Parse(oMyDataReader["initial_unit_cost"].ToString()), gVar.SysPara.UnitCostDP);

						if (decUnitCostSU == 0)
							decUnitCostSU = gFun.MyRound(decimal.Parse(oMyDataReader["purchase_price"].ToString()), gVar.SysPara.UnitCostDP);
					}
					else
						decUnitCostSU = gFun.MyRound(decimal.Parse(oMyDataReader["purchase_price"].ToString()), gVar.SysPara.UnitCostDP);
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if (oMyDataReader != null)
				{
					if (!oMyDataReader.IsClosed)
						oMyDataReader.Close();

					oMyDataReader = null;
				}
			}
			return decUnitCostSU;
		}

		private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// The image Tag holds a goods id, and the first row with that id is removed. When the list
		/// holds only the blank row, a message is shown instead. In edit mode a saved row goes to
		/// mcolGoodsRemove so SaveDetail deletes it, and removing the last row adds a blank one
		/// back.
		/// </summary>
		private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{

				if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
					return;
				}
				int i;
				int intMinRow;

				int intRow;

				string tempstrTag;
				string strGoodsID;

				tempstrTag = (sender as Image).Tag.ToString();

				if (tempstrTag == null)
					return;

				strGoodsID = tempstrTag;
				intMinRow = int.Parse(strGoodsID);

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					intRow = int.Parse(mcolGoodsChose[i].GoodsID);
					if (intRow == intMinRow)
					{

						if (mintOPType == gConst.OP_TYPE_EDIT) // 編輯
						{
							if (mcolGoodsChose[i].GoodsID != null)
							{
								var strDetailID = mcolGoodsChose[i].DetailID;

								if (strDetailID != null && strDetailID.Length > 0)
									mcolGoodsRemove.Add(mcolGoodsChose[i]);
							}
						}

						mcolGoodsChose.RemoveAt(i);

						if (mcolGoodsChose.Count == 0)
							sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows, 1, false);

						txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
						sysFun.UpdateAllRowNo(mcolGoodsChose);

						// The page is rebuilt before the totals because the grid is bound to a
						// copy of the list.
						ShowPage(gConst.CURRENT_PAGE);

						UpdateTotal();

						SetVisibleBatchNo();

						break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Returns the highest stock_count row_id created by the current user for this owner, taken
		/// as the document that was just inserted.
		/// </summary>
		private string GetIDAfterAdd()
		{
			string strID = null;

			try
			{
				strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from stock_count " +
								" where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID.ToString(), false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return strID;
		}

		/// <summary>
		/// The voucher-number panel is hidden in add mode, where no number exists yet, and shown in
		/// edit and view mode.
		/// </summary>
		void SetCtrlsVisible(int intOPType)
		{
			try
			{
				switch (intOPType)
				{
					case gConst.OP_TYPE_ADD:
						spSaleVoucherNo.Visibility = Visibility.Collapsed; // 銷售單號
						break;
					case gConst.OP_TYPE_EDIT:
					case gConst.OP_TYPE_VIEW:
						spSaleVoucherNo.Visibility = Visibility.Visible; // 銷售單號
						break;

				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Entry point that sets the mode. Add mode starts with one blank row. Edit and view load
		/// the header before the rows, because LoadDetail copies the static warehouse that
		/// LoadBaseInfo sets into each row. Edit mode then stores the fingerprint that NeedSave
		/// compares against. Controls and permissions are applied after loading.
		/// </summary>
		public void ReceiveData(int intOPType, string strID, bool blnIsReturn = false)
		{
			try
			{
				mintOPType = intOPType;

				// mstrID is cleared so add mode never keeps the id of a previously shown document.
				mstrID = null;

				switch (intOPType)
				{
					case gConst.OP_TYPE_ADD:
						sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows, 1, false);
						ShowPage(gConst.FIRST_PAGE);

						break;

					case gConst.OP_TYPE_EDIT:
					case gConst.OP_TYPE_VIEW:
						mstrID = strID;
						LoadBaseInfo(mstrID, false);
						LoadDetail(mstrID, false);

						if (mintOPType == gConst.OP_TYPE_EDIT)
							mstrOldFlagSave = GetFlagForNeedSave();

						break;
				}

				SetCtrlsVisible(intOPType);

				Permission(intOPType);

				txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Save the header of this stock count to stock_count
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns>the result of the executed statement, -1 on failure</returns>
		int SaveDocument(MySql.Data.MySqlClient.MySqlTransaction transaction,
			string strWarehouseID,
			string strVoucherNo,
			string strVoucherDateTime,
			string strDesc)
		{
			// Totals are taken from the shown total boxes, so they reflect the last UpdateTotal,
			// and StandardSQLNumber turns them into SQL numbers. Add mode inserts a header with
			// the current user as creator. Edit mode updates row mstrID and returns -1 with a
			// message when mstrID is empty. The description is the only value passed as a
			// parameter.
			int intTemp = -1;

			try
			{
				string strInventory;
				string strStockCount;
				string strQty;
				string strAmount;

				strInventory = gFun.StandardSQLNumber(txtTotalInventory.Text);
				strStockCount = gFun.StandardSQLNumber(txtTotalActualQty.Text);
				strQty = gFun.StandardSQLNumber(txtTotalQtyOfPL.Text);
				strAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);

				var strSQL = "";
				var lstParams = new List<MySql.Data.MySqlClient.MySqlParameter>();
				lstParams.Add(new MySql.Data.MySqlClient.MySqlParameter("@description", strDesc ?? ""));


				if (mintOPType == gConst.OP_TYPE_ADD) // 添加
				{
					strSQL = "insert into stock_count(owner_id,warehouse_id,voucher_no,voucher_date,description,total_amount,created_by," +
						"total_inventory,total_count,total_qty) " +
						"value(" + gVar.gstrOwnerID + "," + strWarehouseID + "," + gFun.SngQuote(strVoucherNo) + "," +
						gFun.SngQuote(strVoucherDateTime) + "," +
						"@description," +
						strAmount + "," + gVar.gUser.UserID.ToString() + "," +
						strInventory + "," + strStockCount + "," +
						strQty + ")";
				}
				else // 編輯
				{
					if (mstrID == null || mstrID.Length <= 0)
					{
						intTemp = -1;
						MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
						return intTemp;
					}

					strSQL = "update stock_count set " +
						" warehouse_id=" + strWarehouseID + "," +
						" voucher_date=" + gFun.SngQuote(strVoucherDateTime) + " ," +
						" description=@description," +
						" total_qty=" + strQty + ", " +
						" total_amount=" + strAmount + "," +
						" modified_by=" + gVar.gUser.UserID + "," +
						" modified_datetime=" + gFun.SngQuote(strVoucherDateTime) + "," +
						" total_inventory=" + strInventory + "," +
						" total_count=" + strStockCount +
						" where row_id =" + mstrID;
				}
				intTemp = ExecuteNonQuery(strSQL, transaction, lstParams);
			}
			catch (Exception ex)
			{
				intTemp = -1;
				MessageBox.Show(ex.Message);
			}

			return intTemp;
		}

		/// <summary>
		/// Runs one statement, or a ';'-joined batch, on the shared connection inside the given
		/// transaction and returns the affected-row count. The command is disposed afterwards, and
		/// exceptions go to the caller.
		/// </summary>
		private int ExecuteNonQuery(string strSQL, MySql.Data.MySqlClient.MySqlTransaction transaction, List<MySql.Data.MySqlClient.MySqlParameter> lstParams)
		{
			using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection, transaction) { CommandTimeout = gConst.TIMEOUT_CMD })
			{
				foreach (var p in lstParams)
					cmd.Parameters.Add(p);

				return cmd.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Save information about this transation to stock_io
		/// </summary>
		/// <param name="transaction"></param>
		/// <param name="strID"></param>
		/// <returns></returns>
		int SaveDetail(MySql.Data.MySqlClient.MySqlTransaction transaction, string strWarehouseID, string strDatetime, string strID = null)
		{
			// Returns -1 on any failure. Otherwise it returns the result of the last statement it
			// ran, or 1 when nothing ran.
			int intInsertCount = 0;
			int intUpdateCount = 0;
			int intResult = 1;
			int i;

			int intVoucherTypeID;

			string strSQL = "";
			string strDetailInsert = "";
			string strInsertValues = "";
			string strConditionDetailID = "";

			string strQty;
			string strUnitCost;
			string strQtySmallUnit;
			string strIsSmallUnit;

			string strBatchID;
			string strBatchNo;

			string strDetailID;

			var lstInsertParams = new List<MySql.Data.MySqlClient.MySqlParameter>();
			var lstUpdateParams = new List<MySql.Data.MySqlClient.MySqlParameter>();

			bool blnAddNew = false;

			try
			{
				intVoucherTypeID = gConst.DOC_TYPE_INVENTORY_ADJUSTMENT;

				// Edit mode first deletes, in one statement, the stock_io rows of removed rows
				// that have a DetailID.
				if (mintOPType == gConst.OP_TYPE_EDIT) // 編輯
				{
					for (i = 0; i < mcolGoodsRemove.Count; i++)
					{
						if (mcolGoodsRemove[i].DetailID != null && mcolGoodsRemove[i].DetailID.Length > 0 && mcolGoodsRemove[i].DetailID != null)
						{
							if (strConditionDetailID.Length > 0)
								strConditionDetailID += ",";
							strConditionDetailID += mcolGoodsRemove[i].DetailID;
						}
					}

					// 刪除已刪除的
					if (strConditionDetailID.Length > 0)
					{
						intResult = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strConditionDetailID + ")", transaction, false);
						if (intResult < 0)
							return -1;
					}
				}

				strDetailInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty_inventory,qty_stock_count,qty,qty_small_unit,is_small_unit,remark,batch_id,avg_unit_cost_su,sort_id)values ";

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null) continue;

					// Add mode inserts every row; edit mode inserts only rows flagged IsNewAdded
					// and updates the rest by DetailID.
					if (mintOPType == gConst.OP_TYPE_ADD)
					{
						blnAddNew = true;
					}
					else if (mintOPType == gConst.OP_TYPE_EDIT)
					{
						if (mcolGoodsChose[i].IsNewAdded)
							blnAddNew = true;
						else
							blnAddNew = false;
					}

					// Each real row needs an inventory value, a decimal counted quantity, a
					// decimal QTY and a unit price. The first failure shows the row and aborts the
					// save, and the caller rolls back.
					if (mcolGoodsChose[i].Inventory == null || mcolGoodsChose[i].Inventory.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11196") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
						return -1;
					}

					if (mcolGoodsChose[i].QTYStockCount == null || mcolGoodsChose[i].QTYStockCount.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("30299") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
						return -1;
					}

					if (!gFun.IsDecimal(mcolGoodsChose[i].QTYStockCount))
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
						return -1;
					}

					if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11197") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
						return -1;
					}

					if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
						return -1;
					}

					if (mcolGoodsChose[i].UnitPrice == null || mcolGoodsChose[i].UnitPrice.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11198") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].SN);
						return -1;
					}


					strQty = (decimal.Parse(mcolGoodsChose[i].QTY)).ToString();

					strUnitCost = gFun.StandardSQLNumber(mcolGoodsChose[i].UnitPrice);

					if (mcolGoodsChose[i].UsingSmallUnit)
					{
						strQtySmallUnit = strQty;
						strIsSmallUnit = "1";
					}
					else
					{
						strIsSmallUnit = "0";

						// With a zero rate, qty_small_unit is stored as 0 and the cost is stored
						// as entered.
						if (mcolGoodsChose[i].UnitConversionRate != 0)
						{
							// Rows entered in the big unit are stored with their small-unit
							// equivalent and a small-unit cost. For example, QTY -2 boxes at rate 12
							// gives qty_small_unit -24. A zero rate stores 0 and keeps the cost as
							// entered.
							strQtySmallUnit = (decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();

							strUnitCost = (decimal.Parse(mcolGoodsChose[i].UnitPrice) / mcolGoodsChose[i].UnitConversionRate).ToString();
						}
						else
						{
							strQtySmallUnit = "0";
						}

					}


					// A row with no batch number stores batch_id -1. Otherwise the id comes from
					// sysFun.InsertAndGetBatchID, and a null result aborts the save.
					if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
					{
						strBatchNo = "";
						strBatchID = "-1";
					}
					else
					{
						strBatchNo = mcolGoodsChose[i].BatchNo;
						strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true, null, "");

						if (strBatchID == null) return -1;
					}


					// New rows are gathered into one multi-row insert. Each remark is passed as a
					// parameter named after the row index, so names stay unique within a batch.
					// Once MAX_NUMBER_OF_SQL rows are gathered, the insert runs and must affect
					// exactly that many rows.
					if (blnAddNew)
					{
						intInsertCount++;
						if (strInsertValues.Length <= 0)
							strInsertValues = strDetailInsert;
						else
							strInsertValues += ",";

						strInsertValues += "("
						+ gVar.gstrOwnerID + "," + intVoucherTypeID + "," + strID + "," + gFun.SngQuote(strDatetime) + "," + strWarehouseID + "," + mcolGoodsChose[i].GoodsID + "," + mcolGoodsChose[i].UnitID + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].Inventory) + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].QTYStockCount) + ","
						+ gFun.StandardSQLNumber(strQty) + "," + gFun.StandardSQLNumber(strQtySmallUnit) + "," + strIsSmallUnit + ",@remark" + i + "," + strBatchID + "," + strUnitCost + "," + mcolGoodsChose[i].RowNo + ")";
						lstInsertParams.Add(new MySql.Data.MySqlClient.MySqlParameter("@remark" + i, mcolGoodsChose[i].Remark ?? ""));

						if (intInsertCount >= gConst.MAX_NUMBER_OF_SQL)
						{
							intResult = ExecuteNonQuery(strInsertValues, transaction, lstInsertParams);
							if (intResult != intInsertCount)
								return -1;

							intInsertCount = 0;
							strInsertValues = "";
							lstInsertParams.Clear();
						}

					}
					else
					{
						strDetailID = mcolGoodsChose[i].DetailID;


						// An existing row gets a full update only when IsDataChanged finds a
						// difference; otherwise only sort_id is rewritten, so a new row order is
						// still saved. The statements are joined with ';' and run in groups of
						// MAX_NUMBER_OF_SQL.
						bool blnHasChanges = IsDataChanged(strDetailID, strDatetime);

						intUpdateCount++;
						if (strSQL.Length > 0)
							strSQL += ";";

						if (blnHasChanges)
						{
							strSQL = strSQL + "update stock_io set " +
								" voucher_date=" + gFun.SngQuote(strDatetime) + " ," +
								" unit_id=" + mcolGoodsChose[i].UnitID + " ," +
								" qty_inventory=" + gFun.StandardSQLNumber(mcolGoodsChose[i].Inventory) + "," +
								" qty_stock_count=" + gFun.StandardSQLNumber(mcolGoodsChose[i].QTYStockCount) + "," +
								" qty=" + gFun.StandardSQLNumber(strQty) + "," +
								" qty_small_unit=" + gFun.StandardSQLNumber(strQtySmallUnit) + "," +
								" is_small_unit=" + strIsSmallUnit + "," +
								" remark=@uremark" + i + "," +
								" batch_id=" + strBatchID + "," +
								" avg_unit_cost_su=" + strUnitCost + "," +
								" sort_id=" + mcolGoodsChose[i].RowNo + " " +
								" where row_id =" + strDetailID;
							lstUpdateParams.Add(new MySql.Data.MySqlClient.MySqlParameter("@uremark" + i, mcolGoodsChose[i].Remark ?? ""));
						}
						else // otherwise, just update the sort ID
						{
							strSQL = strSQL + "update stock_io set " +
								" sort_id=" + mcolGoodsChose[i].RowNo + " " + 
								" where row_id =" + strDetailID;
						}
							

						if (intUpdateCount >= gConst.MAX_NUMBER_OF_SQL)
						{
							intResult = ExecuteNonQuery(strSQL, transaction, lstUpdateParams);
							if (intResult < 0)
								return -1;

							intUpdateCount = 0;
							strSQL = "";
							lstUpdateParams.Clear();
						}
					}

				}

				// Insert and update groups still pending after the loop run here.
				if (strInsertValues.Length > 0)
				{
					intResult = ExecuteNonQuery(strInsertValues, transaction, lstInsertParams);
					if (intResult < 0)
						return -1;
				}

				if (strSQL.Length > 0)
				{
					intResult = ExecuteNonQuery(strSQL, transaction, lstUpdateParams);
					if (intResult < 0)
						return -1;
				}
				
			}
			catch (Exception ex)
			{
				intResult = -1;
				MessageBox.Show(ex.Message);
			}
			return intResult;
		}


		/// <summary>
		/// A changed deadline marks every row as changed. Otherwise the row with strRowID is
		/// compared as strings with its loaded copy, so "1.50" against "1.5" counts as a change.
		/// Inventory, counted quantity, QTY, price, amount, unit, remark and, when batches are on,
		/// batch id are compared. A row id not found in both lists gives false.
		/// </summary>
		bool IsDataChanged(string strRowID, string strDateTime)
		{
			int i;
			int j;
			bool blnIsChanged = false;

			try
			{
				// 日期也可能會改變
				if (mdtDeadline != mdtOldDeadline)
					return true;

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{

					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					if (strRowID == mcolGoodsChose[i].DetailID)
					{

						for (j = 0; j < mcolGoodsOriginal.Count; j++)
						{
							if (mcolGoodsOriginal[j].GoodsID == null)
								continue;

							if (strRowID == mcolGoodsOriginal[j].DetailID)
							{
								bool blnBatchNoChanged = false;

								if (gVar.SysPara.EnabledBatchNo)
								{
									// A batch id set now but different from the original, or
									// cleared while the original had one, counts as a batch
									// change.
									if (mcolGoodsChose[i].BatchID != null &&
										mcolGoodsChose[i].BatchID.CompareTo(mcolGoodsOriginal[j].BatchID) != 0)
									{
										blnBatchNoChanged = true;
									}
									else if (mcolGoodsChose[i].BatchID == null && mcolGoodsOriginal[j].BatchID != null)
									{

										blnBatchNoChanged = true;
									}
								}

								// 在倉數量
								if (mcolGoodsChose[i].Inventory != mcolGoodsOriginal[j].Inventory ||
									// 實點數量
									mcolGoodsChose[i].QTYStockCount != mcolGoodsOriginal[j].QTYStockCount ||
									// 損溢數量
									mcolGoodsChose[i].QTY != mcolGoodsOriginal[j].QTY ||
									// 單位成本
									mcolGoodsChose[i].UnitPrice != mcolGoodsOriginal[j].UnitPrice ||
									// 單據金額
									mcolGoodsChose[i].Amount != mcolGoodsOriginal[j].Amount ||
									// 單位
									mcolGoodsChose[i].UnitID != mcolGoodsOriginal[j].UnitID ||
									// 備註
									mcolGoodsChose[i].Remark != mcolGoodsOriginal[j].Remark ||
									blnBatchNoChanged
								)
								{
									blnIsChanged = true;
								}
								break;
							}

						}

						break;
					}

				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			return blnIsChanged;
		}

		/// <summary>
		/// On Enter, the keyword box looks the text up as a goods code and adds the goods directly.
		/// Text that matches no goods opens the selection dialog with the same text as search
		/// keywords.
		/// </summary>
		private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Return)
				{
					var keywords = txtKeywords.Text.Trim();
					if (keywords.Length <= 0)
						return;

					string strKeyword = keywords;
					GS1Class gs1Data = null;

					// With GS1 parsing on, a string that parses as GS1 is looked up by its GTIN,
					// and the parsed data goes to AddToCart with the goods.
					if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
					{
						gs1Data = sysFun.ParseGS1(strKeyword);
						if (gs1Data != null)
						{
							strKeyword = gs1Data.GTIN;
						}
					}

					var strGoodsID = sysFun.GetGoodsIDFromCode(strKeyword);

					if (strGoodsID != null)
					{
						AddToCart(false, strGoodsID, false, -1, gs1Data);

						// A direct add scrolls to the end, refreshes totals and clears the box for
						// the next entry.
						gFun.ScrollToEnd(scrMain);

						UpdateTotal();
						txtKeywords.Text = "";
						txtKeywords.Focus();
					}
					else
					{
						SelectGoods(keywords); //pass barcode as parameter to search for name
					}

				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Concatenates the header texts and, for each real row, warehouse, unit, OrderQTY, QTY,
		/// DiscPrice, amount and remark, then hashes the string with EncryptClass.GetMd5. Null row
		/// fields are skipped, so a null value and an empty one give the same fingerprint.
		/// </summary>
		string GetFlagForNeedSave()
		{
			string strFlag = null;
			string strValues = "";

			try
			{
				strValues = txtWarehouse.Text;
				strValues += txtDeadline.Text;
				strValues += txtTotalActualQty.Text.Trim();
				strValues += txtTotalQtyOfPL.Text.Trim();
				strValues += txtDesc.Text.Trim();

				for (int i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID == null)
						continue;

					if (mcolGoodsChose[i].WarehouseID != null) strValues += mcolGoodsChose[i].WarehouseID;

					if (mcolGoodsChose[i].UnitID != null) strValues += mcolGoodsChose[i].UnitID;

					if (mcolGoodsChose[i].OrderQTY != null) strValues += mcolGoodsChose[i].OrderQTY;

					if (mcolGoodsChose[i].QTY != null) strValues += mcolGoodsChose[i].QTY;

					if (mcolGoodsChose[i].DiscPrice != null) strValues += mcolGoodsChose[i].DiscPrice;

					if (mcolGoodsChose[i].Amount != null) strValues += mcolGoodsChose[i].Amount;

					if (mcolGoodsChose[i].Remark != null) strValues += mcolGoodsChose[i].Remark;

				}

				strFlag = EncryptClass.GetMd5(strValues, 32);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			return strFlag;
		}

		/// <summary>
		/// True when the current fingerprint differs from the one taken at the last edit-mode load.
		/// With no stored fingerprint, as in add mode, it is true.
		/// </summary>
		bool NeedSave()
		{
			bool blnNeedSave = false;

			try
			{
				mstrNewFlagSave = GetFlagForNeedSave();

				if (mstrNewFlagSave.Equals(mstrOldFlagSave))
					blnNeedSave = false;
				else
					blnNeedSave = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

			return blnNeedSave;
		}

		/// <summary>
		/// Exports the document through ExcelHelper.ExportInventoryCount. A new document is first
		/// saved, given the user has add or admin rights, and its id is read back. Edited data is
		/// saved first only if the user agrees. Export and save stay disabled and the cursor waits
		/// until finally.
		/// </summary>
		private void HandlePrint()
		{
			bool blnNeedUseOldData = false;
			string strVoucherNo = null;

			try
			{

				btnExport.IsEnabled = false;
				btnSave.IsEnabled = false;

				Mouse.OverrideCursor = Cursors.Wait;

				if (txtWarehouse.Text.Length <= 0)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30052"));
					return;
				}

				//清除空白行
				sysFun.RemoveEmptyRows(mcolGoodsChose);

				// Add mode without add or admin rights returns without exporting; the finally
				// block still restores the buttons and cursor.
				switch (mintOPType)
				{
					case gConst.OP_TYPE_ADD: //添加
						if (gVar.gUser.StockCountAdd == 1 || gVar.gUser.IsAdmin == 1)
						{
							if (!Save(false, false))
								return;

							// Save has already set mstrID, and GetIDAfterAdd reads the id again
							// from the database; null aborts the export.
							mstrID = GetIDAfterAdd();

							if (mstrID == null)
							{
								MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
								return;
							}

							strVoucherNo = txtVoucherNo.Text;
						}
						else
							return;

						break;

					case gConst.OP_TYPE_EDIT: //修改

						if (gVar.gUser.StockCountEdit == 1 || gVar.gUser.IsAdmin == 1)
						{
							if (NeedSave())
							{
								if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
								{
									if (!Save(false, false))
										return;
								}
								else
									blnNeedUseOldData = true;
							}
						}

						strVoucherNo = txtVoucherNo.Text;

						break;
					default:

						strVoucherNo = txtVoucherNo.Text;
						break;

				}

				ObservableCollection<GoodsChoseClass> curcolGoodsChose;

				if (blnNeedUseOldData)
					curcolGoodsChose = mcolGoodsOriginal;
				else
					curcolGoodsChose = mcolGoodsChose;

				ExcelHelper.ExportInventoryCount(gConst.MSG_ID_INVENTORY_ADJUSTMENT,
					this,
					curcolGoodsChose,
					strVoucherNo,
					txtWarehouse.Text,
					txtDeadline.Text,
					txtTotalInventory.Text,
					txtTotalActualQty.Text,
					txtTotalQtyOfPL.Text,
					txtCodeAndSymbol.Text + txtTotalAmount.Text,
					txtDesc.Text);


			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				btnSave.IsEnabled = true;
				btnExport.IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			HandlePrint();
		}

		/// <summary>
		/// Accepts typed text matching a leading-dot number or digits with at most one dot, and
		/// rejects a second "." when the box already contains one. For example, "5" is accepted,
		/// and "." is rejected in "3.2".
		/// </summary>
		private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			var textboxFilter = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");

			if (textboxFilter.IsMatch(e.Text))
				if (e.Text != "." || !((TextBox)sender).Text.Contains(e.Text))
				{
					e.Handled = false;
					return;
				}

			e.Handled = true; //Cancel Event
		}

		private void txtCountedQty_LostFocus(object sender, RoutedEventArgs e)
		{
			mblnFoucusCountQty = false;
		}

		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{

		}

		private void txtCountedQty_GotFocus(object sender, RoutedEventArgs e)
		{
			mblnFoucusCountQty = true;
			GridClass.SelectAllText(sender, e);
		}

		/// <summary>
		/// Key filtering for price boxes is left to gFun.AllowTextBoxDecimal with PriceDP decimals;
		/// its result decides whether the key is blocked.
		/// </summary>
		private void txtDiscPrice_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
		}

		/// <summary>
		/// Opens the document list tab through the main window.
		/// </summary>
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			var oMain = (MainWindow)Window.GetWindow(this);
			oMain.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST, -1, null, null, null, null, null, null);
		}

		private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
		{
			var setupWin = new PrinterSetupWindow();
			setupWin.Owner = (MainWindow)Window.GetWindow(this);
			setupWin.ReceiverData(gConst.MSG_ID_INVENTORY_ADJUSTMENT);
			setupWin.ShowDialog();
		}

		/// <summary>
		/// The grid's minimum height and the description box's position are set only on the first
		/// Loaded event; later Loaded events leave the layout alone.
		/// </summary>
		private void uc_Loaded(object sender, RoutedEventArgs e)
		{
			if (mblnFirstTimeLoad)
			{
				sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
				gFun.PlaceAbove(txtDesc, srcBottom, 0d);
				mblnFirstTimeLoad = false;
			}
		}

		/// <summary>
		/// Counted-quantity boxes accept decimals up to QtyDP places, as decided by
		/// gFun.AllowTextBoxDecimal.
		/// </summary>
		private void txtCountedQty_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
		}

		/// <summary>
		/// After confirmation, every row goes to mcolGoodsRemove and the list is emptied.
		/// SaveDetail later deletes only rows that have a DetailID, and only in edit mode. A blank
		/// row is inserted again so the grid still has a place to type.
		/// </summary>
		private void btnClearAllGoods_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)) // already empty, nothing to delete
					return;

				if (MessageBox.Show(gFun.ReadTextFromLanguage("30298"), "", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
					return;

				for (int i = 0; i < mcolGoodsChose.Count; i++)
					mcolGoodsRemove.Add(mcolGoodsChose[i]);

				mcolGoodsChose.Clear();
				UpdateTotal();
				sysFun.InsertRow(grd, mcolGoodsChose, mintSN.ToString(), ref mintSN, gConst.DOC_CATEGORY_INVENTORY, "txtGoodsName", null, "1");
				ShowPage(gConst.FIRST_PAGE);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// The image Tag holds the row SN. The batch selection dialog opens modally with that row's
		/// index and object when a real row matches.
		/// </summary>
		private void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			int i;
			int intIndex = -1;
			string tempstrTag;

			string strTempSN;
			try
			{
				tempstrTag = (sender as Image).Tag.ToString();

				if (tempstrTag == null || tempstrTag.Length <= 0)
					return;

				Mouse.OverrideCursor = Cursors.Wait;

				strTempSN = tempstrTag;

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID != null &&
						mcolGoodsChose[i].SN.Equals(strTempSN))
					{
						intIndex = i;
						break;
					}
				}

				if (intIndex >= 0)
				{
					SelectBatchNoWindow oSelectBatchNoWindow = new SelectBatchNoWindow();
					oSelectBatchNoWindow.Owner = (MainWindow)Window.GetWindow(this);
					oSelectBatchNoWindow.ReceiveData(this, gConst.MSG_ID_INVENTORY_ADJUSTMENT, intIndex, mcolGoodsChose[intIndex], null);
					oSelectBatchNoWindow.ShowDialog();
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// The box Tag holds the row SN. Leaving the box re-queries inventory for that row's goods,
		/// including its batch, and recomputes profit-or-loss without touching cost.
		/// </summary>
		private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
		{
			int i;
			string tempstrTag;

			string strTempSN;
			try
			{
				tempstrTag = (sender as TextBox).Tag.ToString();

				if (tempstrTag == null)
					return;

				strTempSN = tempstrTag;

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID != null &&
						mcolGoodsChose[i].SN.Equals(strTempSN))
					{
						UpdateInventoryAndCost(true, false, true, false, false, true, int.Parse(mcolGoodsChose[i].GoodsID));
						break;
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
		{
			sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_INVENTORY_ADJUSTMENT, this, sender, mcolGoodsChose, mstrWarehouseID);
		}

		/// <summary>
		/// Here the box Tag holds the goods id. Typing a valid decimal recomputes only
		/// profit-or-loss for that goods, with no inventory or cost query.
		/// </summary>
		private void txtCountedQty_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (!mblnFoucusCountQty) return;
				if ((sender as TextBox).Tag == null) return;
				if (!gFun.IsDecimal((sender as TextBox).Text)) return;

				string tempstrTag = (sender as TextBox).Tag.ToString();

				UpdateInventoryAndCost(false, false, true, false, false, true, int.Parse(tempstrTag));
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Needs a warehouse, a deadline and at least one real row before starting a full
		/// recalculation.
		/// </summary>
		void ReCalculate(bool blnRecalInventory, bool blnRecalCost)
		{
			try
			{
				if (!IsValid())
				{
					SelectDeadlineWarehouse();
					return;
				}

				if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
					return;
				}

				BeginThreadDelegate(blnRecalInventory, blnRecalCost);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnReCalculateCost_Click(object sender, RoutedEventArgs e)
		{
			ReCalculate(false, true);
		}

		/// <summary>
		/// Case-insensitive substring search on goods code that scrolls to the first match's index
		/// in the whole list, without changing the page; FindItem also moves to the right page.
		/// </summary>
		private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				int i;

				string strCode = txtGoodsCode.Text.Trim().ToLower();

				if (strCode.Length <= 0)
					return;

				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsCode.ToLower().Contains(strCode))
					{
						sysFun.DatagridScrollIntoRow(grd, i, true);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Return)
					FindItem();

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void uc_Unloaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Finds the first row whose goods code contains the typed text, ignoring case, switches to
		/// its page and scrolls to it.
		/// </summary>
		void FindItem()
		{
			try
			{

				int i, j;
				// 先得出在現有全部商品中的行數，先尋找指定號碼，尋找之後出現的行數，判斷當前這行要跳轉到第幾頁，在跳轉至指定行
				string strCode = txtGoodsCode.Text.Trim().ToLower();

				if (strCode.Length <= 0)
					return;

				// The page is i + 1 divided by the page size, rounded up: with 50 per page, i 49
				// gives 50/50 = 1 with no remainder, so page 1, and i 50 gives 1 with remainder 1,
				// so page 2.
				for (i = 0; i < mcolGoodsChose.Count; i++)
				{
					if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsCode.ToLower().Contains(strCode))
					{
						GetTotalPage();
						//判斷當前行為多少頁
						j = (i + 1) / mintPageSize;

						if ((i + 1) % mintPageSize != 0)
							j += 1;

						//判斷是否切換頁數
						if (mintCurPage != j)
						{
							mintCurPage = j;
							ShowPage(gConst.CURRENT_PAGE);
						}

						//獲取當前顯示行數
						var intRowOnPage = i - (mintCurPage - 1) * mintPageSize;

						// The position on the page is i minus the rows before the page: i 50 on
						// page 2 is row 0.
						sysFun.DatagridScrollIntoRow(grd, intRowOnPage, true);

						break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void imgFind_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			FindItem();
		}

		/// <summary>
		/// Opens the warehouse and deadline dialog modally with the current values and makes the
		/// panel visible afterwards. When a flag was set while the dialog was open, it shows the
		/// new values and recalculates every row. Inventory is re-queried only when the flag says
		/// it changed, but cost is always re-queried, even for rows that have it. Both flags are
		/// cleared afterwards.
		/// </summary>
		void SelectDeadlineWarehouse()
		{
			try
			{
				mblnNeedUpdateInventory = false;
				mblnNeedUpdateCost = false;

				//選擇倉庫日期
				var oSelectWarehouseDate = new SelectWarehouseDate();
				oSelectWarehouseDate.Owner = Window.GetWindow(this);
				oSelectWarehouseDate.ReceiveData(mstrWarehouseID, mdtDeadline);
				oSelectWarehouseDate.ShowDialog();

				spWarehouseAndDeadline.Visibility = Visibility.Visible;

				if (mblnNeedUpdateInventory || mblnNeedUpdateCost)
				{
					txtWarehouse.Text = mstrWarehouseName;
					ShowDeadline(mdtDeadline);
					UpdateInventoryAndCost(mblnNeedUpdateInventory, true, mblnNeedUpdateCost, true, true);
					mblnNeedUpdateInventory = false;
					mblnNeedUpdateCost = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void imgDeadline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SelectDeadlineWarehouse();
		}

		private void EndThread()
		{
		}

		private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
		{
			GridClass.SelectAllText(sender, e);
		}

		/// <summary>
		/// Invoking the delegate runs DoBackgroudWork synchronously on the calling thread.
		/// mblnIsThreadRunning stops a second start while one is running.
		/// </summary>
		private void BeginThreadDelegate(bool blnRecalInventory, bool blnRecalCost)
		{
			try
			{
				if (mblnIsThreadRunning) return;

				mblnNeedEndThread = false;
				mblnIsThreadRunning = true;

				var threadDel = new ThreadDelegate(DoBackgroudWork);
				threadDel.Invoke(blnRecalInventory, blnRecalCost);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private delegate void ThreadDelegate(bool blnRecalInventory, bool blnRecalCost);



		/// <summary>
		/// Disables both recalculate buttons and runs one full recalculation through
		/// Dispatcher.Invoke, which waits for it. Inventory and cost are re-queried even for rows
		/// that already have them, as selected by the two flags. On success, a message tells which
		/// recalculation ran. finally restores the cursor and buttons and clears the running flag.
		/// </summary>
		void DoBackgroudWork(bool blnRecalInventory, bool blnRecalCost)
		{
			Mouse.OverrideCursor = Cursors.Wait;

			string strMsg;

			try
			{
				btnReCalculateInventory.IsEnabled = false;
				btnReCalculateCost.IsEnabled = false;

				ThreadDelegate threadDelMethod = delegate (bool blnRecalInventory2, bool blnRecalCost2)
				  {
					  // The anonymous method reads the outer parameters; its own arguments carry
					  // the same values.
					  if (UpdateInventoryAndCost(blnRecalInventory, blnRecalCost, true, true, true))
					  {
						  if (blnRecalInventory == true)
							  strMsg = gFun.ReadTextFromLanguage("11119");
						  else
							  strMsg = gFun.ReadTextFromLanguage("11121");

						  MessageBox.Show(strMsg);
					  }

					  mblnIsThreadRunning = false;
				  };

				Dispatcher.Invoke(DispatcherPriority.Normal, threadDelMethod, blnRecalInventory, blnRecalCost);

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;

				btnReCalculateInventory.IsEnabled = true;
				btnReCalculateCost.IsEnabled = true;
				mblnIsThreadRunning = false;
			}
		}


		private void btnReCalculateInventory_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ReCalculate(true, false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Shows the date in the short date format of the current culture, followed by a
		/// zero-padded 24-hour time; for example, 9:05:03 becomes "09:05:03".
		/// </summary>
		private void ShowDeadline(DateTime oDT)
		{
			try
			{
				string strDT;
				string strHour;
				string strMinute;
				string strSecond;

				strHour = string.Format("{0:D2}", oDT.Hour);
				strMinute = string.Format("{0:D2}", oDT.Minute);
				strSecond = string.Format("{0:D2}", oDT.Second);

				strDT = oDT.ToShortDateString();
				strDT = strDT + " " + strHour + ":" + strMinute + ":" + strSecond;

				txtDeadline.Text = strDT;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Validates, removes blank and duplicate rows, and then in one transaction writes the
		/// header, takes a new voucher number first when adding, writes the rows, and updates cost
		/// flags through CostClass. Commit or rollback happens in finally. After a commit the
		/// refresh flags for other screens are set, and the document is reloaded in edit mode.
		/// </summary>
		bool Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
		{
			string strID = null;
			string strWarehouseID;

			string strVoucherNo = null;
			string strVoucherDate;
			string strOldVoucherDate;

			string strDesc = "";

			MySql.Data.MySqlClient.MySqlTransaction transaction = null;

			bool blnSavedOk = false;
			bool blnNeedClose = false;
			bool blnHasException = false;

			try
			{
				btnSave.IsEnabled = false;
				btnExport.IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;

				if (txtWarehouse.Text.Length <= 0)
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30052"));
					return false;
				}

				// The warehouse id is read from the static field, not from the text box checked
				// above.
				strWarehouseID = mstrWarehouseID;

				//清除空白行
				sysFun.RemoveEmptyRows(mcolGoodsChose);

				if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
				{
					MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
					return false;
				}

				strVoucherDate = gFun.FormatDateTime(mdtDeadline, false, false);
				strOldVoucherDate = gFun.FormatDateTime(mdtOldDeadline, false, false);

				strDesc = txtDesc.Text.Trim();

				// 删除重复的行
				RemoveDuplicates();
				// Connection state is reset before the transaction starts. Every write below, up
				// to UpdateFlagWhenSave, uses this transaction.
				MysqlClass.CloseCnn(false);

				transaction = MysqlClass.Connection.BeginTransaction();

				blnNeedClose = true;

				//添加新单号到表

				if (mintOPType == gConst.OP_TYPE_ADD) // 添加
				{
					strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, mdtDeadline, gConst.DOC_TYPE_INVENTORY_ADJUSTMENT, false);

					if (strVoucherNo == null || strVoucherNo.Length <= 0)
						return false;

				}

				if (SaveDocument(transaction, strWarehouseID, strVoucherNo, strVoucherDate, strDesc) < 0)
					return false;

				//获取该单据号
				if (mintOPType == gConst.OP_TYPE_ADD) // 添加
				{
					// The new header's id is read back by voucher number and creator, newest row
					// first, and kept in mstrID for the reload.
					strID = MysqlClass.GetOneFieldValue("select row_id from stock_count where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and created_by=" + gVar.gUser.UserID.ToString() + " order by row_id desc", false);
					mstrID = strID;
				}
				else
				{
					strID = mstrID;
				}


				//保存单据详细信息
				if (SaveDetail(transaction, strWarehouseID, strVoucherDate, strID) < 0)
					return false;

				if (!CostClass.UpdateFlagWhenSave(transaction, gConst.DOC_TYPE_INVENTORY_ADJUSTMENT, strID, strVoucherDate, strOldVoucherDate, mintOPType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal, -1, -1))
					return false;

				blnSavedOk = true;

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				// Every early return after the transaction began still reaches this block, which
				// rolls back unless blnSavedOk was set.
				if (blnNeedClose)
				{
					if (blnSavedOk)
					{
						transaction.Commit();

						btnSave.IsEnabled = true;
						btnExport.IsEnabled = true;

						// The returned flag is set only here, so Save returns true only after a
						// commit.
						blnHasException = true;


						gVar.NeedRefreshStockCountQuery = true;
						gVar.NeedRefreshGoods_Goods = true;
						gVar.NeedRefresh_InventoryReport = true;
						gVar.NeedRefresh_InventoryDetail = true;
						gVar.NeedRefresh_BatchNoList = true;

						// A new document switches to edit mode through ChangeFromAddToEdit; an
						// edited one is reloaded in place, which also takes a new save
						// fingerprint.
						if (mintOPType == gConst.OP_TYPE_ADD) // 添加
						{
							ChangeFromAddToEdit();
						}
						else
						{
							ReceiveData(mintOPType, mstrID, false);
						}

						if (blnShowMsgOfSuccess) MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
					}
					else
						transaction.Rollback();
				}

				if (blnSetCursorToBeNull) Mouse.OverrideCursor = null;

				btnSave.IsEnabled = true;
				btnExport.IsEnabled = true;
			}

			return blnHasException;
		}

		/// <summary>
		/// The image Tag holds the SN of the row passed to sysFun.InsertRow.
		/// </summary>
		private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var strSN = (sender as Image).Tag.ToString();

			sysFun.InsertRow(grd, mcolGoodsChose, strSN, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, "txtGoodsName", txtTotalRows, null);
			ShowPage(gConst.CURRENT_PAGE); //手動添加新行後需要更新當前頁數
		}


		/// <summary>
		/// Typing in a focused goods-name box, once the control has loaded and a warehouse and
		/// deadline are set, hands the text and the row index found from the box's SN Tag to
		/// GridClass's search popup.
		/// </summary>
		private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (mblnFirstTimeLoad)
					return;

				if (!mblnFoucusGoodsName)
					return;

				if (!IsValid())
				{
					SelectDeadlineWarehouse();
					return;
				}

				mtxtCurGoodsName = sender as TextBox;

				var strTag = (sender as TextBox).Tag.ToString();
				var intSN = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);

				GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intSN, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecordsPop, true);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (popSearchGoods.IsOpen == false)
			{
				sysFun.ScrollViewerPreviewMouseWheel(sender, e);
			}
		}

		/// <summary>
		/// Keys in a goods-name box go to GridClass's popup handling, but only after a warehouse
		/// and deadline are set; otherwise the selection dialog opens instead.
		/// </summary>
		private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!IsValid())
			{
				SelectDeadlineWarehouse();
				return;
			}

			var intSN = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());

			GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intSN, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecordsPop, true);
		}

		/// <summary>
		/// Records the focused box and its row SN, so a goods picked from the popup replaces this
		/// row.
		/// </summary>
		private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
		{
			mblnFoucusGoodsName = true;
			mtxtCurGoodsName = sender as TextBox;
			if ((sender as TextBox).Tag != null)
				mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
			else
				mintSNPopup = -1;

			GridClass.SelectAllText(sender, e);
		}

		private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
		{
			mblnFoucusGoodsName = false;
		}


		/// <summary>
		/// Applies the goods selected in the popup to the focused row. Picking the goods already on
		/// that row just closes the popup and restores the name. Otherwise AddToCart replaces the
		/// row. After success, a blank row is appended when the list no longer ends in one, and
		/// focus moves to the counted-quantity box. A failed add reopens the popup at its first
		/// item.
		/// </summary>
		void HandleConfirmGoodsPopup()
		{
			try
			{
				if (mstrGoodsIDOnListView != null)
				{
					var strTag = mtxtCurGoodsName.Tag.ToString();
					var i = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
					if (i < 0) return;

					// intOldGoodsID is true when the row already had a goods item before this
					// pick.
					var intOldGoodsID = mcolGoodsChose[i].GoodsID != null;
					if (intOldGoodsID && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[i].GoodsID))
					{
						popSearchGoods.IsOpen = false;
						if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[i].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
							mtxtCurGoodsName.Text = mcolGoodsChose[i].GoodsName;

						mtxtCurGoodsName.Focus();

						return;
					}

					//add goods to grid here
					if (AddToCart(false, mstrGoodsIDOnListView, true, mintSNPopup))
					{
						if (!intOldGoodsID)
						{
							// Only a previously blank row can need a new trailing blank row, and
							// only when the last row now holds goods.
							if (mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
							{
								sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows, 1, false);
								sysFun.UpdateAllRowNo(mcolGoodsChose);
								ShowPage(gConst.CURRENT_PAGE);
								sysFun.FocusTextBoxOnGrid(grd, i, "txtCountedQty");
							}
							else
								sysFun.FocusTextBoxOnGrid(grd, i, "txtCountedQty");
						}
						else
							sysFun.FocusTextBoxOnGrid(grd, i, "txtCountedQty");

						lsvSearchGoods.ItemsSource = null;
						popSearchGoods.IsOpen = false;
					}
					else // 添加失敗
					{
						popSearchGoods.IsOpen = true;
						GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
		}

		private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			HandleConfirmGoodsPopup();
		}

		private void lsv_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				HandleConfirmGoodsPopup();
		}

		private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
		}

		private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
		}

		private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
		{
			gVar.SmallTooltip.IsOpen = false;
		}
	

		/// <summary>
		/// Each pager button disables itself and shows the wait cursor while the page is rebuilt,
		/// and finally restores both.
		/// </summary>
		private void btnFirstPage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(sender as Button).IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;

				ShowPage(gConst.FIRST_PAGE);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				(sender as Button).IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		private void btnPrevPage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(sender as Button).IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;

				ShowPage(gConst.PREV_PAGE);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				(sender as Button).IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		private void btnNextPage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(sender as Button).IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;

				ShowPage(gConst.NEXT_PAGE);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				(sender as Button).IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
		{
			sysFun.CopyGridCell(e, grd);
		}

		private void grd_MouseLeave(object sender, MouseEventArgs e)
		{
			gVar.SmallTooltip.IsOpen = false;
		}

		/// <summary>
		/// On Enter with GS1 parsing on, text that parses as GS1 is passed to
		/// sysFun.UpdateBatchNoAndExpiration for the row named by the box's Tag.
		/// </summary>
		private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
				{
					var keywords = (sender as TextBox).Text.Trim();
					if (keywords.Length <= 0) return;

					GS1Class gs1Data = sysFun.ParseGS1(keywords);

					if (gs1Data != null)
					{
						sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, gs1Data, (sender as TextBox).Tag.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Needs a warehouse and deadline first. The import window opens modally with the warehouse
		/// name and deadline text, and rows it adds or updates through AddInBatch are then
		/// recalculated in one update.
		/// </summary>
		private void btnImport_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!IsValid()) {
					SelectDeadlineWarehouse();
					return;
				}
				
				var oWin = new InventoryAdjustmentImportWindow();
				oWin.ReceiveData(this, mstrWarehouseName, txtDeadline.Text);
				oWin.Owner = (MainWindow)Window.GetWindow(this);
				oWin.ShowDialog();

				if (mblnNeedUpdateInventoryAndCost)
				{
					UpdateInventoryAndCost(true, true, true);
					mblnNeedUpdateInventoryAndCost = false;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnLastPage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				(sender as Button).IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;

				ShowPage(gConst.LAST_PAGE);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				(sender as Button).IsEnabled = true;
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Changes made before the first Loaded event are ignored. A null selection falls back to
		/// gConst.DEFAULT_PAGE_SIZE without being stored. A real selection is saved to the per-user
		/// ini, and the grid returns to page 1.
		/// </summary>
		private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (mblnFirstTimeLoad == false)
				{
					if (cboPageSize.SelectedValue == null)
						mintPageSize = gConst.DEFAULT_PAGE_SIZE;
					else
					{
						mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
						sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
					}

					ShowPage(gConst.FIRST_PAGE);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Popup paging reruns the search with the text of the current goods-name box.
		/// </summary>
		private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			GridClass.ListViewPaging(gConst.PREV_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecordsPop, mtxtCurGoodsName.Text);
		}

		private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			GridClass.ListViewPaging(gConst.NEXT_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecordsPop, mtxtCurGoodsName.Text);
		}

		private void btnHidePopup_Click(object sender, RoutedEventArgs e)
		{
			popSearchGoods.IsOpen = false;
		}

		private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecordsPop);
		}

		/// <summary>
		/// Grid key handling is skipped while the search popup is open, so those keys go to the
		/// popup instead.
		/// </summary>
		private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (popSearchGoods.IsOpen == false)
				{
					GridClass.HandleGridPreviewKeyDown(sender, e);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
	}
}
