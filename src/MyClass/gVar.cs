/*
 * Holds process-wide state as static fields of a partial class: change flags, session settings,
 * and cached lookup tables and collections. Every field is a plain public static with no property
 * wrapper, locking or change notification, so any later read sees a write but bindings are not
 * told. Bool fields start false; the others start at fixed values, null, or new empty objects.
 * PaymentModeClass shows the pattern: it filters its SQL by gstrOwnerID, which starts as "0", and
 * caches the result in dtblPaymentMode.
 */
using seltalor.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using ZXing.Common;

namespace seltalor.MyClass
{
    /// <summary>
    ///共用变量类
    /// </summary>
    partial class gVar
    {

        public static int DBVersion;
        #region Flag Begin

        #region Common
        /// <summary>
        /// Like every bool field declared in this class, it starts false, so each flag is off until
        /// some code sets it.
        /// </summary>
        public static bool gblnIsUsingOnlineTrial = false;
        #endregion
        /// <summary>
        /// Starts at 1 rather than the 0 the runtime would give an unset int.
        /// </summary>
        public static int ServerID = 1;
        public static int TrialDaysRemainning = 0;
        public static bool gblnHasExpired = false;
        public static bool gblnIsInstalledInternationalSW = false;
        public static bool gblnIsFromMSStore = false;
        public static bool gblnIsCrossCountries = false;
        public static bool gblnIsFromAboutPage = false;
        public static bool gblnAlreadyShowMsgForNoNeedUpgrade = false;
        public static bool gblnAlreadyShowUpgradePage = false;
        /// <summary>
        /// Starts at 1, meaning no scaling; the trailing comment lists other factors, all multiples
        /// of 0.25 from 1.25 upward.
        /// </summary>
        public static double gdblScreenScale = 1; // 1.25, 1.5, 1.75, 2.0 ... 2.25, 2.5,
        #region Goods
        /// <summary>
        /// Each flag is a separate field, so clearing NeedRefreshGoods_Goods leaves
        /// NeedRefreshGoods_SelectGoods and the rest of this group untouched; a change that
        /// concerns several targets has to set each one.
        /// </summary>
        public static bool NeedRefreshCategory_Goods = false;
        public static bool NeedRefreshGoods_Goods = false;
        public static bool NeedRefreshGoods_SelectGoods = false;
        public static bool NeedRefreshSpecType_GoodsEdit = false;
        public static bool NeedRefreshSpec_GoodsEdit = false;

        public static bool NeedRefreshGoods_dtAllGoods = false;
        public static bool NeedRefreshGoods_Popup = false;
        public static bool NeedRefreshCategory_MultiSpec = false;
        public static bool NeedRefreshSpec_MultiSpec = false;
        public static bool NeedRefreshPic = false;
        #endregion

        #region Customer
        /// <summary>
        /// NeedReload and NeedRefresh flags are distinct fields even for the same subject, so
        /// setting NeedReloadCustomerComboBox does not set NeedRefreshCustomer_Customer.
        /// </summary>
        public static bool NeedReloadCustomerComboBox = false;
        public static bool NeedReloadCustomerGrid = false;
        /// <summary>
        /// Both last-added IDs start null and are strings, not ints, so readers must check for null
        /// before using them.
        /// </summary>
        public static string gstrCustomerIDLastAdded = null;
        public static string gstrSupplierIDLastAdded = null;

        public static bool NeedRefreshCustomer_Customer = false;
        // Customer
        public static bool NeedRefreshCustomer_Qtn = false;
        public static bool NeedRefreshCustomer_SO = false;
        public static bool NeedRefreshCustomer_SO_FOLLOW_UP = false;
        public static bool NeedRefreshCustomer_Invoice = false;
        public static bool NeedRefreshCustomer_SalesReturn = false;
        public static bool NeedRefreshCustomer_CustomerStatement = false;
        public static bool NeedRefreshCustomer_CustomerDue = false;
        public static bool NeedRefreshCustomer_GrossProfit = false;
        public static bool NeedRefreshCustomer_ReceivePayment = false;
        public static bool NeedRefreshCustomer_ExclusivePrice = false;
        public static bool NeedRefreshCustomer_Sold = false;
        //报表
        public static bool NeedRefreshCustomer_QtnList = false;
        public static bool NeedRefreshCustomer_SOList = false;
        public static bool NeedRefreshCustomer_InvoiceList = false;
        public static bool NeedRefreshCustomer_SalesQtyReport = false;
        public static bool NeedRefreshCustomer_ReceivePaymentQuery = false;
        /// Other Data
        public static bool NeedRefreshData_ExclusivePrice = false;
        #endregion

        #region Supplier
        /// <summary>
        /// NeedReloadSupplier is separate from NeedRefreshSupplier_Supplier, matching the customer
        /// pair above.
        /// </summary>
        public static bool NeedReloadSupplier = false;

        public static bool NeedRefreshSupplier_Supplier = false;
        // Supplier
        public static bool NeedRefreshSupplier_PO = false;
        public static bool NeedRefreshSupplier_PI = false;
        public static bool NeedRefreshSupplier_PI_RETURN = false;
        public static bool NeedRefreshSupplier_PI_ExpressCompany = false;
        public static bool NeedRefreshSupplier_ReceiveItemsDetails = false;
        public static bool NeedRefreshSupplier_SupplierStatement = false;
        public static bool NeedRefreshSupplier_SupplierDue = false;
        public static bool NeedRefreshSupplier_MakePayment = false;
        public static bool NeedRefreshSupplier_MakePaymentQuery = false;
        public static bool NeedRefreshSupplier_PurchaseAdviser = false;
        public static bool NeedRefreshSupplier_POQuery = false;
        public static bool NeedRefreshSupplier_RIQuery = false;
        /// Other Data
        public static bool NeedRefreshData_SupplierDue = false;
        public static bool NeedRefreshData_CustomerDue = false;
        public static bool NeedRefreshStatement_CustomerStatement = false;
        public static bool NeedRefreshStatement_SupplierStatement = false;

        #endregion

        #region Bill Begin
        /// <summary>
        /// This category flag is grouped with the bill flags, while the other category flags sit in
        /// the goods region, so find flags by exact name rather than by region.
        /// </summary>
        public static bool NeedRefreshCategory_GoodsCategory = false;
        public static bool NeedRefreshQtnList = false;
        public static bool NeedRefreshSOList = false;
        public static bool NeedRefreshSOFollowUp = false;
        public static bool NeedRefreshInvoiceList = false;
        public static bool NeedRefreshPicking = false;
        public static bool NeedRefreshPaymentSB = false;
        public static bool NeedRefreshPurchaseAdvise = false;
        public static bool NeedRefreshPOQuery = false;
        public static bool NeedRefreshReceiveItemsQuery = false;
        public static bool NeedRefreshPaymentReceiveItems = false;
        #endregion

        #region Warehouse Begin
        public static bool NeedRefreshInternalStockinQuery = false;
        public static bool NeedRefreshInternalStockoutQuery = false;
        public static bool NeedRefreshWarehouse = false;
        public static bool NeedReloadWarehouse = false;
        public static bool NeedRefreshGoodsTransferQuery = false;
        public static bool NeedRefreshStockCountQuery = false;
        #endregion

        #region Finance Begin
        public static bool NeedRefreshReceivePaymentQuery = false;
        public static bool NeedRefreshOtherIncomeQuery = false;
        public static bool NeedRefreshOtherExpenseQuery = false;
        public static bool NeedRefreshMakePaymentQuery = false;
        public static bool NeedRefreshRunningAccount = false;
        #endregion

        #region Maintain Begin
        /// <summary>
        /// Raising these does not refresh gVar.dtblPaymentMode, because cboLoadPaymentMode reloads
        /// that cache only when its blnRefershData argument is true or the table is null or has no
        /// rows.
        /// </summary>
        public static bool NeedRefreshPaymentMode = false;
        public static bool NeedRefreshPaymentMode_sb = false;
        public static bool NeedRefreshPaymentMode_so = false;
        public static bool NeedRefreshPaymentMode_po = false;
        public static bool NeedRefreshPaymentMode_ri = false;
        public static bool NeedRefreshPaymentMode_ReceivePayment = false;
        public static bool NeedRefreshPaymentMode_MakePayment = false;
        public static bool NeedRefreshPaymentMode_RunningAccount = false;

        /// <summary>
        /// Delivery status, delivery method, payment terms, unit and currency each get one flag per
        /// target, so a single change may need several of these set.
        /// </summary>
        public static bool NeedRefreshDeliveryStatus_DeliveryStatusWindow = false;
        public static bool NeedRefreshDeliveryStatus_Invoice = false;
        public static bool NeedRefreshDeliveryStatus_InvoiceList = false;

        public static bool NeedRefreshDeliveryMethods_DeliveryMethodsWindow = false;
        public static bool NeedRefreshDeliveryMethods_Qtn = false;
        public static bool NeedRefreshDeliveryMethods_QtnList = false;
        public static bool NeedRefreshDeliveryMethods_SO = false;
        public static bool NeedRefreshDeliveryMethods_Invoice = false;
        public static bool NeedRefreshDeliveryMethods_Picking = false;

        public static bool NeedRefreshPaymentTerms_PaymentTerms = false;
        public static bool NeedRefreshPaymentTerms_qtn = false;
        public static bool NeedRefreshPaymentTerms_so = false;
        public static bool NeedRefreshPaymentTerms_sb = false;
        public static bool NeedRefreshPaymentTerms_ri = false;
        public static bool NeedRefreshPaymentTerms_po = false;

        public static bool NeedRefreshUnit_Unit = false;
        public static bool NeedRefreshUnit_EditGoods = false;

        public static bool NeedRefreshCurrency_Currency = false;
        public static bool NeedRefreshCurrency_EditCS = false;
        #endregion

        #region Report Begin

        public static bool NeedRefresh_InventoryReport = false;
        public static bool NeedRefresh_InventoryDetail = false;
        public static bool NeedRefresh_BatchNoList = false;
        public static bool NeedRefreshGrossProfit = false;
        public static bool NeedRefreshNetProfit = false;

        #endregion

        #region Roles
        public static bool NeedRefresh_Roles = false;
        #endregion

        #endregion Flag End
        #region State Var Begin

        public static int gintCurLanguageID = 0;
        /// <summary>
        /// CategoryID and CategoryName start null and CategoryLevel starts at -1; those are the
        /// values any reader sees until they are assigned.
        /// </summary>
        public static string CategoryID = null;
        public static string CategoryName = null;
        public static int CategoryLevel = -1;
        /// <summary>
        /// Starts null, so it has to be assigned before any member is used, or a
        /// NullReferenceException follows.
        /// </summary>
        public static ToolTip SmallTooltip = null;
        /// <summary>
        /// Built once at type initialization; refilling it with Clear and Add keeps the same
        /// instance that bindings hold, while assigning a new collection leaves existing bindings
        /// on the old one.
        /// </summary>
        public static ObservableCollection<WarehouseClass> glstWarehouse = new ObservableCollection<WarehouseClass>();

        /// <summary>
        /// There is one cancel flag per import kind and each is independent; once set to true, it
        /// stays true until some code writes false again.
        /// </summary>
        public static bool gblnNeedToCancelImportGoods = false;
        public static bool gblnNeedToCancelImportCustomer = false;
        public static bool gblnNeedToCancelImportEP = false;
        public static bool gblnNeedToCancelImportSupplier = false;
        public static bool gblnNeedToCancelImportInventoryAdjustment = false;
        public static bool gblnExporting = false;

        #endregion
        #region 配置 Begin

        /// <summary>
        /// Both INI handles start null, so reading through either before it is assigned throws
        /// NullReferenceException.
        /// </summary>
        public static IniFile giniConfig = null;
        /// <summary>
        /// 用户本机配置文件
        /// </summary>
        public static IniFile giniLocal = null;
        /// <summary>
        /// 保存当前登录酸的用户信息
        /// </summary>
        public static UserClass gUser = null;

        /// <summary>
        /// 店主ID，当前用户所有者ID
        /// </summary>
        public static string gstrOwnerID = "0";

        /// <summary>
        /// 保存授权信息类
        /// </summary>
        public static LicenseClass gLicense = null;

        /// <summary>
        /// Language keys bound by name in XAML ({x:Static local:gVar.gResourcePath}).
        /// </summary>
        public static ResourcePathClass gResourcePath = new ResourcePathClass();

        /// <summary>
        /// 保存常规设置
        /// </summary>
        public static sysParaClass SysPara = null;

        /// <summary>
        /// 保存条码设置
        /// </summary>
        public static BarcodeClass BarcodePara = null;

        /// <summary>
        /// 保存主要币种
        /// </summary>    
        public static CurrencyClass PrimaryCurrency = new CurrencyClass();

        /// <summary>
        /// These collections and lists start empty rather than null, so enumerating them before
        /// they are filled simply yields nothing.
        /// </summary>
        public static ObservableCollection<PrintParaClass> gcolPrintParas = new ObservableCollection<PrintParaClass>();
        public static List<IDTextClass> lstPriceType = new List<IDTextClass>();
        public static List<IDTextClass> lstSalesOrderStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstQtnStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstPOStatus = new List<IDTextClass>();
        public static List<IDTextClass> lstRowsPerPage = new List<IDTextClass>();

        #endregion 配置 End
        #region 常用数据集 Begin

        /// <summary>
        /// The DataSet and the ObservableCollections here start empty, while every DataTable below
        /// starts null, so check a table for null before reading its Rows.
        /// </summary>
        public static DataSet gDSGoodsCategory = new DataSet();
        public static ObservableCollection<CSClass> gcolCustomers = new ObservableCollection<CSClass>();
        public static ObservableCollection<CSClass> gcolSuppliers = new ObservableCollection<CSClass>();
        public static DataTable DataTableWarehouseWithAll = null;
        public static DataTable dtblVoucherNoStartLetter = null;
        public static DataTable dtCurrencies = null;
        /// <summary>
        /// PaymentModeClass.cboLoadPaymentMode fills this cache with payment_mode_id and
        /// payment_mode_name columns, and setting it to null makes the next call reload it. A
        /// reload assigns a new table, so a ComboBox bound earlier to the old table's DefaultView
        /// keeps showing the old rows until it is loaded again.
        /// </summary>
        public static DataTable dtblPaymentMode = null;
        public static DataTable dtblDeliveryStatus = null;
        public static DataTable dtblDeliveryMethods = null;
        public static DataTable dtblCommonCurrency = null;
        /// <summary>
        /// Both start at -1 until assigned, so a check for the unset state has to compare against
        /// -1, not 0.
        /// </summary>
        public static int CustomerIDReservedRetail = -1;
        public static int CustomerIDReservedWholesale = -1;

        #endregion 常用数据集 End
        #region Classes Begin
        /// <summary>
        /// Starts null, unlike PrimaryCurrency and gResourcePath, which are constructed during type
        /// initialization.
        /// </summary>
        public static CompanyClass gMyCompany = null;


        #endregion Classes End

        /// <summary>
        /// This is a separate store from the dtCurrencies and dtblCommonCurrency tables, and
        /// filling one of the three does not fill the others.
        /// </summary>
        public static ObservableCollection<CurrencyClass> colCurrencies = new ObservableCollection<CurrencyClass>();
    }
}
