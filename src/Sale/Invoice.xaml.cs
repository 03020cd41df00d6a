/*
 * Code-behind for a WPF sales invoice control. It holds the invoice's goods lines, customer,
 * currency, deposit and payment figures as fields. Those fields are shared by event handlers that
 * run only while their text box has focus, and by helpers that query MySQL. Before a goods search
 * starts, a customer must be chosen and, when multi-currency sales are on, a non-zero exchange
 * rate entered. The constructor builds the controls, loads reserved customers and warehouses, and
 * applies the batch and UDF column settings. SetVisiblePaymentBtns then shows payment controls
 * according to user rights, operation type and how much of the total is paid.
 */
using seltalor.MyClass;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO.Ports;
using System.Printing;
using System.Windows.Markup;

namespace seltalor.Sale
{
	public partial class Invoice : UserControl
	{
		/// <summary>
		/// These constants map the shared gConst operation codes; OPTYPE_SHOW is view mode, which
		/// CanAddEdit and SetVisiblePaymentBtns treat as read-only.
		/// </summary>
		private const int OPTYPE_ADD = gConst.OP_TYPE_ADD;
		private const int OPTYPE_EDIT = gConst.OP_TYPE_EDIT;
		private const int OPTYPE_SHOW = gConst.OP_TYPE_VIEW;
		private const int OPTYPE_ADD_FROM_VO = gConst.OP_TYPE_ADD_FROM_ORDER;
		/// <summary>
		/// Column indexes into grd.Columns; UpdateUDFTitle expects the five UDF columns to sit next
		/// to each other at 23 to 27, just before INDEX_BARCODE at 28.
		/// </summary>
		private const int INDEX_MODEL = 4;
		private const int INDEX_SPEC = 5;
		private const int INDEX_QTY = 6;
		private const int INDEX_ORDER_QTY = 7;
		private const int INDEX_SHIP_QTY = 8;
		private const int INDEX_NOT_SHIPPED_QTY = 9;
		private const int INDEX_UNIT_PRICE = 10;
		private const int INDEX_OFF = 11;
		private const int INDEX_DISCOUNT_RATE = 12;
		private const int INDEX_DISC_PRICE = 13;
		private const int INDEX_AMOUNT = 14;
		private const int INDEX_TAX_RATE = 15;
		private const int INDEX_TAX = 16;
		private const int INDEX_INVENTORY = 19;
		private const int INDEX_BATCH_NO = 20;
		private const int INDEX_EXPIRATION_DATE = 21;
		private const int INDEX_BATCH_NO_INVENTORY = 22;
		private const int INDEX_UDF1 = 23;
		private const int INDEX_BARCODE = 28;
		private const int INDEX_SO_NO = 29;

		/// <summary>
		/// mcolGoodsChose holds the grid's lines; handlers find a row by matching a TextBox Tag
		/// against this collection.
		/// </summary>
		private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
		private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
		private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
		private ObservableCollection<GoodsChoseClass> mcolGoodsSO = new ObservableCollection<GoodsChoseClass>();
		private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
		/// <summary>
		/// While true, txtGoodsName_TextChanged returns at once, so text filled in during loading
		/// does not start a goods search.
		/// </summary>
		private bool mblnFirstTimeLoad = true;
		private int mintOPType = OPTYPE_ADD;
		private bool mblnNeedToRefreshTotalQTY;
		private bool mblnIsReturn;
		private bool mblnFocuscboWarehouse;
		private bool mblnIsReservedCustomer;
		private bool mblnIsMultipleSO;
		private bool mblnNeedScrollToEnd;
		private KeyEventArgs mLastKeyEventSearchCustomer;
		private CurrencyClass moCSCurreny = new CurrencyClass();
		/// <summary>
		/// Each focus flag is set on GotFocus and cleared on LostFocus; for example
		/// mblnFocusItemTaxRate lets txtItemTaxRate_TextChanged react to typing but not to text set
		/// by code.
		/// </summary>
		private bool mblnFocusQty;
		private bool mblnFocusUnitPrice;
		private bool mblnFocusDiscRate;
		private bool mblnFocusDiscPrice;
		private bool mblnFocusAmount;
		private bool mblnFocusAdjustment;
		private bool mblnFocusDepositDeduction;
		private bool mblnFocusItemTaxRate;
		private bool mblnFocusTaxRate;
		private int mintSN;
		private int mintIsTaxInclusive;
		private string mstrSBID;
		private string mstrSOID;
		/// <summary>
		/// GetDepositeBalance subtracts the deductions made by other invoices from mdecOrderDeposit
		/// and stores the result in mdecDepositBalance.
		/// </summary>
		private decimal mdecOrderDeposit;
		private decimal mdecDepositBalance;
		private decimal mdecTotalAmountReceived;
		private decimal mdecTotalPaidExceptDepositDeduction;
		private decimal mdecTotalPaidExceptThisPayAndDepositDeduction;
		private decimal mdecPaymentWhenBill;
		private ResultClass mResultRP;
		private string mstrOldFlagSave;
		private string mstrNewFlagSave;
		private string mstrOldDateTime;
		private bool mblnIsThreadRunning;
		private int mintMsgID = -1;
		private bool mblnIsSwitchingUnit;
		/// <summary>
		/// Cached result of ExistPayment; SetVisiblePaymentBtns refreshes it only when called with
		/// blnRereadExistRP true.
		/// </summary>
		private bool mblnExistRP;
		private bool mblnFocusCS;
		private CSClass moCS;
		private string mstrOldCustomerID;
		private int mintSNPopup = -1;
		private bool mblnFoucusGoodsName;
		private TextBox mtxtCurGoodsName;
		private string mstrGoodsIDOnListView;

		/// <summary>
		/// Opens the goods search popup for the row whose name box changed, but only after loading,
		/// while the box has focus, and once customer and exchange rate pass validation.
		/// </summary>
		private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (mblnFirstTimeLoad)
				{
					return;
				}
				if (!mblnFoucusGoodsName)
				{
					return;
				}
				if (!IsValidCSAndExRate())
				{
					return;
				}
				// The sender is kept as the current name box, and its Tag selects the matching row
				// in mcolGoodsChose.
				mtxtCurGoodsName = (sender as TextBox);
				string strTag = (sender as TextBox).Tag.ToString();
				int intIndexOfmcolGoods = seltalor.MyClass.sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTag);
				// The grid, popup, list view and paging text boxes are passed so the shared helper
				// can fill and page the results for that row.
				seltalor.MyClass.GridClass.SearchTextBox_TextChanged(sender as TextBox, this.grd, intIndexOfmcolGoods, this.popSearchGoods, this.lsvSearchGoods, this.spResult, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public string GetID()
		{
			return mstrSBID;
		}

		public int GetOPType()
		{
			return mintOPType;
		}

		/// <summary>
		/// Any exception is shown in a message box and skips the remaining steps, so the control
		/// can be left partly set up.
		/// </summary>
		public Invoice()
		{
			try
			{
				InitializeComponent();
				seltalor.MyClass.MysqlClass.CloseCnn(false);
				InitCtrls();
				seltalor.MyClass.sysFun.LoadReservedCustomer();
				SetVisibleBatchNo();
				UpdateUDFTitle();
				seltalor.MyClass.WarehouseClass.LoadWarehouseToAppRes(seltalor.MyClass.gVar.NeedReloadWarehouse, false);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// With a deposit of 500 and 120 already deducted by other invoices, the balance is 380; if
		/// the deposit is 0 or less, no query runs and the balance is 0.
		/// </summary>
		private void GetDepositeBalance(int intOPType, string strSOID, string strSBID = null)
		{
			decimal decTotalDeduction = 0m;
			decimal decDepositBalance = 0m;
			try
			{
				if (this.mdecOrderDeposit > 0m)
				{
					string strSQL = "select sum(deposit_deduction) from sb where owner_id=" + seltalor.MyClass.gVar.gstrOwnerID + " and soid=" + strSOID;
					// When editing or viewing a saved invoice, its own deduction is excluded so
					// that it is not counted against itself.
					if (strSBID != null && (intOPType == OPTYPE_EDIT || intOPType == OPTYPE_SHOW))
					{
						strSQL = strSQL + " and sbid!=" + strSBID;
					}
					string strTotalDeduction = seltalor.MyClass.MysqlClass.GetOneFieldValue(strSQL, false);
					// SUM over no matching rows yields NULL in MySQL, which arrives here as null
					// or empty and counts as 0.
					if (strTotalDeduction == null || strTotalDeduction.Length <= 0)
					{
						decTotalDeduction = default(decimal);
					}
					else
					{
						decTotalDeduction = gFun.MyRound(decimal.Parse(strTotalDeduction), seltalor.MyClass.gVar.SysPara.AmountDP);
					}
					decDepositBalance = this.mdecOrderDeposit - decTotalDeduction;
				}
				this.txtDepositBalance.Text = seltalor.MyClass.gFun.Thousands(decDepositBalance, seltalor.MyClass.gVar.SysPara.AmountDP);
				this.mdecDepositBalance = decDepositBalance;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// The rate is checked only when multi-currency sales are enabled. An empty rate shows a
		/// message, opens the rate edit and returns false. A zero rate shows a message and returns
		/// false. A parse error is caught and also returns false, because blnResult is still false.
		/// </summary>
		private bool IsValidExRate()
		{
			bool blnResult;
			blnResult = false;
			try
			{
				if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales)
				{
					if (this.txtExRate.Text.Trim().Length <= 0)
					{
						System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11382"));
						HandleModfiyExRate();
						return false;
					}
					if (decimal.Parse(this.txtExRate.Text.Trim()) == 0)
					{
						System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11383"));
						return false;
					}
				}
				blnResult = true;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
			return blnResult;
		}

		/// <summary>
		/// A customer is checked before the exchange rate, and a missing customer puts focus back
		/// on the customer box.
		/// </summary>
		private bool IsValidCSAndExRate()
		{
			try
			{
				if (this.cboCustomer.SelectedValue == null)
				{
					System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11462"));
					this.cboCustomer.Focus();
					return false;
				}
				if (!IsValidExRate())
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
			return true;
		}

		private void cboCustomer_GotFocus(object sender, RoutedEventArgs e)
		{
			mblnFocusCS = true;
		}

		private void cboCustomer_LostFocus(object sender, RoutedEventArgs e)
		{
			mblnFocusCS = false;
		}

		/// <summary>
		/// Recomputes the line prices through the shared helper, using the tax-inclusive setting
		/// and the sales category, then refreshes totals; LostFocus refreshes them again with true.
		/// </summary>
		private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (!mblnFocusItemTaxRate)
				{
					return;
				}
				seltalor.MyClass.DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
				UpdateTotal(false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
		{
			mblnFocusItemTaxRate = true;
			GridClass.SelectAllText(sender, e);
		}

		private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
		{
			mblnFocusItemTaxRate = false;
			UpdateTotal(true);
		}

		/// <summary>
		/// Walks the five UDF columns from INDEX_UDF1 upward; each one is shown with its configured
		/// header or collapsed.
		/// </summary>
		private void UpdateUDFTitle()
		{
			try
			{
				int intIndexUDF;
				intIndexUDF = INDEX_UDF1;
				if (seltalor.MyClass.gVar.SysPara.EnabledGoodsUDF1)
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Visible;
					grd.Columns[intIndexUDF].Header = seltalor.MyClass.gVar.SysPara.GoodsUDFName1;
				}
				else
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Collapsed;
				}
				intIndexUDF++;
				if (seltalor.MyClass.gVar.SysPara.EnabledGoodsUDF2)
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Visible;
					grd.Columns[intIndexUDF].Header = seltalor.MyClass.gVar.SysPara.GoodsUDFName2;
				}
				else
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Collapsed;
				}
				intIndexUDF++;
				if (seltalor.MyClass.gVar.SysPara.EnabledGoodsUDF3)
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Visible;
					grd.Columns[intIndexUDF].Header = seltalor.MyClass.gVar.SysPara.GoodsUDFName3;
				}
				else
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Collapsed;
				}
				intIndexUDF++;
				if (seltalor.MyClass.gVar.SysPara.EnabledGoodsUDF4)
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Visible;
					grd.Columns[intIndexUDF].Header = seltalor.MyClass.gVar.SysPara.GoodsUDFName4;
				}
				else
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Collapsed;
				}
				intIndexUDF++;
				if (seltalor.MyClass.gVar.SysPara.EnabledGoodsUDF5)
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Visible;
					grd.Columns[intIndexUDF].Header = seltalor.MyClass.gVar.SysPara.GoodsUDFName5;
				}
				else
				{
					grd.Columns[intIndexUDF].Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Any one of the add, edit or admin rights is enough, but view mode always returns false;
		/// for example, a user with only SbEdit in add mode gets true.
		/// </summary>
		private bool CanAddEdit(int intOPType)
		{
			if ((seltalor.MyClass.gVar.gUser.SbAdd == 1 || seltalor.MyClass.gVar.gUser.SbEdit == 1 || seltalor.MyClass.gVar.gUser.IsAdmin == 1) && intOPType != OPTYPE_SHOW)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only real receipts count: link rows whose source type is deposit deduction or order
		/// deposit are ignored. A query error shows a message and returns false.
		/// </summary>
		private bool ExistPayment(string strSBID)
		{
			bool blnExist;
			blnExist = false;
			try
			{
				blnExist = MysqlClass.ExistedData("select row_id from receive_payement_vs_invoice where sbid=" + strSBID + "  and owner_id = " + gVar.gstrOwnerID + " and from_doc_type_id not in (" + gConst.DOC_TYPE_DEPOSIT_DEDUCTION.ToString() + "," + gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ")", false);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
			return blnExist;
		}

		/// <summary>
		/// Adding is allowed for admins and for users with either the add or the edit receipt
		/// right.
		/// </summary>
		private bool CanAddPayment()
		{
			if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.ReceivePaymentEdit == 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Editing needs admin or the edit right; the add right alone is not enough.
		/// </summary>
		private bool CanEditPayment()
		{
			if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentEdit == 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Every control is first reset to a default and then adjusted, so the result does not
		/// depend on what the previous call showed.
		/// </summary>
		private void SetVisiblePaymentBtns(int intOPType, bool blnRereadExistRP = false)
		{
			try
			{
				spTotalPaid.Visibility = Visibility.Visible;
				spBalanceDue.Visibility = Visibility.Visible;
				spFastPayment.Visibility = Visibility.Collapsed;
				if (gVar.SysPara.EnabledSmallChange)
				{
					btnPayInFull.Visibility = Visibility.Collapsed;
				}
				else
				{
					btnPayInFull.Visibility = Visibility.Visible;
				}
				imgAddPayment.Visibility = Visibility.Collapsed;
				imgEditPayment.Visibility = Visibility.Collapsed;
				// A reserved customer gets only the fast-payment panel; paid and balance-due
				// figures are hidden.
				if (mblnIsReservedCustomer)
				{
					spFastPayment.Visibility = Visibility.Visible;
					btnPayInFull.Visibility = Visibility.Collapsed;
					spTotalPaid.Visibility = Visibility.Collapsed;
					spBalanceDue.Visibility = Visibility.Collapsed;
				}
				else
				{
					if (!CanAddPayment() && !CanEditPayment())
					{
						spFastPayment.Visibility = Visibility.Collapsed;
						imgAddPayment.Visibility = Visibility.Collapsed;
						imgEditPayment.Visibility = Visibility.Collapsed;
					}
					// In add modes only the fast-payment panel can appear; the edit and view path
					// below needs the edit right.
					if (intOPType == OPTYPE_ADD || intOPType == OPTYPE_ADD_FROM_VO)
					{
						if (CanAddPayment())
						{
							spFastPayment.Visibility = Visibility.Visible;
						}
					}
					else if (CanEditPayment())
					{
						decimal decTotal;
						// Absolute values let return invoices with negative amounts compare the
						// same way; a total of -200 with -200 paid becomes 200 and 200, so add is
						// hidden.
						decTotal = decimal.Parse(txtTotalAmountAfterDiscount.Text);
						decTotal = Math.Abs(decTotal);
						decimal decTotalPaid;
						decTotalPaid = Math.Abs(decimal.Parse(txtTotalPaid.Text));
						// Once the amount paid covers the total, no further payment can be added.
						// A zero total with zero paid falls through, and add is also refused there
						// because decTotal is 0.
						if (decTotalPaid >= decTotal && decTotalPaid != 0)
						{
							imgAddPayment.Visibility = Visibility.Collapsed;
						}
						else if (CanAddPayment() && decTotal != 0 && decTotalPaid < decTotal && mintOPType != OPTYPE_SHOW)
						{
							imgAddPayment.Visibility = Visibility.Visible;
						}
						// In view mode this block is skipped, so the edit image stays collapsed
						// and add can only appear from the check above, which also excludes view
						// mode.
						if (mintOPType != OPTYPE_SHOW)
						{
							if (blnRereadExistRP)
							{
								mblnExistRP = ExistPayment(mstrSBID);
							}
							// An existing payment shows the edit image; otherwise add appears
							// under the same rights-and-balance conditions as above.
							if (mblnExistRP)
							{
								imgEditPayment.Visibility = Visibility.Visible;
							}
							else if (CanAddPayment() && decTotal != 0 && decTotalPaid < decTotal)
							{
								imgAddPayment.Visibility = Visibility.Visible;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
			}
		}
	}
}
