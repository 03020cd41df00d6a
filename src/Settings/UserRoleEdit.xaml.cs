/*
 * Edits the permission set of one role in a WPF user control. It reads that set from, and writes
 * it back to, one row of the MySQL role table, shown as checkboxes grouped into sales, purchase,
 * inventory, fund and settings panels. The host calls ReceiveData with a mode and a role id, which
 * stores them in the two fields, applies feature and licence based visibility, and in edit or view
 * mode fills the checkboxes from the database. btnSave_Click checks the name through IsValid,
 * turns each ticked box into a 0 or 1 flag, and writes the whole row with either an INSERT or an
 * UPDATE. The remaining handlers keep dependent checkboxes and module panels in step as the user
 * toggles them, and the bulk buttons change many boxes at once through sysFun.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MySql.Data.MySqlClient;
using System.Management;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        /// <summary>
        /// Id of the role being edited or viewed, as handed to ReceiveData. It is joined as text
        /// into the duplicate-name query and into the UPDATE's WHERE clause. It is null in add
        /// mode, and neither of those add-mode paths reads it.
        /// </summary>
        private string mstrRoleID;
        /// <summary>
        /// Current mode, assigned by ReceiveData before any other method reads it. Permission
        /// compares it only with OP_TYPE_VIEW, while IsValid and btnSave_Click compare it only with
        /// OP_TYPE_ADD. So every value other than add, including the initial -1, takes the edit
        /// path: the duplicate check that excludes mstrRoleID and the UPDATE statement.
        /// </summary>
        private int mintOPType = -1;//操作类别--1.添加记录 2.修改记录（record_id） 3.查看记录  -1.无数据
        /// <summary>
        /// Builds the XAML tree first, because InitCtrls sets properties on named controls that
        /// exist only after InitializeComponent. An exception from either step is shown in a
        /// message box instead of being thrown. The control is then still created, but it may be
        /// only partly set up.
        /// </summary>
        public UserRoleEdit()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// One-time setup that depends only on installation and licence globals, not on any role.
        /// It picks the caption for the sales bill text and decides whether the sales details panel
        /// is offered. LoadRole later reads spSalesDetails.Visibility to decide whether to load the
        /// sales details flags. That only works because the constructor runs this before
        /// ReceiveData can be called.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                string strText;
                // The caption comes from the language resource, and gblnIsInstalledInternationalSW
                // alone decides which of the two keys is read. A failing lookup lands in the catch
                // below, and the text box keeps its XAML text.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strText = gFun.ReadTextFromLanguage("10820");
                }
                else
                {
                    strText = gFun.ReadTextFromLanguage("20414");
                }
                this.txtSalesBill.Text = strText;

                // The panel is collapsed first and shown again only for the online trial or when
                // the licence EditionType equals 5. Permission and LoadRole repeat this exact test
                // for the currency add and delete boxes and for the follow-up and purchase details
                // panels.
                this.spSalesDetails.Visibility = Visibility.Collapsed;
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    this.spSalesDetails.Visibility = Visibility.Visible;
                }
               
               

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies visibility rules taken from the system parameters and the licence, then locks
        /// the form in view mode. It reads mintOPType, so ReceiveData assigns the mode before
        /// calling it. It also runs before LoadRole, which depends on the follow-up panel
        /// visibility set here. Each switch only shows or hides controls and leaves the IsChecked
        /// values alone. btnSave_Click reads those values without looking at visibility.
        /// </summary>
        private void Permission()
        {
            try
            {
                // The batch-number checkboxes and their separator line are shown or hidden
                // together, driven only by the EnabledBatchNo system parameter.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    this.spBatchNoList.Visibility = Visibility.Visible;
                    this.lineBatchNoList.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spBatchNoList.Visibility = Visibility.Collapsed;
                    this.lineBatchNoList.Visibility = Visibility.Collapsed;
                }
                // Picking permissions are offered only when picking is enabled. A collapsed
                // spPicking does not stop btnSave_Click from saving chkViewPicking and
                // chkPrintPicking if they are ticked.
                if (gVar.SysPara.EnabledPicking)
                {
                    this.spPicking.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spPicking.Visibility = Visibility.Collapsed;
                }
                // Initial visibility of the below-limit-price option. LoadRole and the
                // chkEditSalesPrices handlers may change it again, because they also consider
                // whether the role may edit sales prices.
                if (gVar.SysPara.EnabledSalesLimitPrice)
                {
                    this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Visible;                    
                }
                else
                {
                    this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Collapsed;
                }


                // Same licence test as InitCtrls. Add and delete currency, the sales order
                // follow-up panel and the purchase details panel appear only for the online trial
                // or EditionType 5. chkViewCurrency and chkEditCurrency are outside this switch
                // and stay visible in every edition.
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    this.chkAddCurrency.Visibility = Visibility.Visible;
                    this.chkEditCurrency.Visibility = Visibility.Visible;
                    this.chkDeleteCurrency.Visibility = Visibility.Visible;

                    this.spSalesOrderFollowUp.Visibility = Visibility.Visible;
                    this.spPurchaseDetails.Visibility = Visibility.Visible;

                }
                else
                {
                    this.chkAddCurrency.Visibility = Visibility.Collapsed;
                    this.chkEditCurrency.Visibility = Visibility.Collapsed;
                    this.chkDeleteCurrency.Visibility = Visibility.Collapsed;

                    this.spSalesOrderFollowUp.Visibility = Visibility.Collapsed;
                    this.spPurchaseDetails.Visibility = Visibility.Collapsed;

                }
                // The delivery method and delivery status panels each follow their own system
                // parameter. Their flags are read in the settings block of btnSave_Click whether
                // or not the panels are shown.
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    this.spDeliveryMethods.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spDeliveryMethods.Visibility = Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    this.spDeliveryStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spDeliveryStatus.Visibility = Visibility.Collapsed;
                }

                // The payment terms panel is likewise driven by a single system parameter.
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    this.spPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spPaymentTerms.Visibility = Visibility.Collapsed;
                }

                // Both barcode-related goods checkboxes depend on the one EnabledBarcode parameter
                // and are always shown or hidden as a pair.
                if (gVar.SysPara.EnabledBarcode)
                {
                    this.chkAutoGenBarcode_Add.Visibility= Visibility.Visible;
                    this.chkPrintBarcode.Visibility = Visibility.Visible;
                }
                else
                {
                    this.chkAutoGenBarcode_Add.Visibility = Visibility.Collapsed;
                    this.chkPrintBarcode.Visibility = Visibility.Collapsed;
                }

                // In view mode the save area is collapsed and ReadOnlyHelper makes everything
                // under dockMain read-only, so the loaded role can be inspected but not saved.
                // There is no else branch, so add and edit modes keep whatever read-only state the
                // XAML defines.
                if (mintOPType == gConst.OP_TYPE_VIEW)
                {
                    this.spSave.Visibility = Visibility.Collapsed;
                    ReadOnlyHelper.SetReadOnlyMode(this.dockMain, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks the role name before a save and reports the first problem found in a message box.
        /// It returns false when the name is empty or only spaces, or when another role of the
        /// current owner already has that name. Otherwise it returns true. A failing query is not
        /// caught here; it reaches the catch in btnSave_Click, which shows the exception text.
        /// </summary>
        private Boolean IsValid()
        {
            string strSql;
            // Trimming makes a name of only spaces count as empty. The trimmed form is also the
            // value the duplicate query compares with.
            string strRoleName = this.txtRoleName.Text.Trim();
            if (strRoleName.Length <= 0)
            {              
                MessageBox.Show(gFun.ReadTextFromLanguage("11804"));
                return false;
            }

            // Add mode looks for any row of this owner with the same name. Example: with a role
            // named "Clerk" already stored for gstrOwnerID, creating "  Clerk " trims to "Clerk",
            // the query finds that row, and the save is blocked with the second message.
            if (mintOPType == gConst.OP_TYPE_ADD)//添加
            {
                // The owner id and the quoted name are joined into the SQL text; the name passes
                // through gFun.SngQuote.
                strSql = "select owner_id from role where owner_id=" + gVar.gstrOwnerID + " and role_name=" + gFun.SngQuote(strRoleName);
            }
            else //修改
            {
                // Edit mode adds role_id != mstrRoleID so the role being edited cannot clash with
                // itself. Example: saving role 7 under its own current name passes. Renaming role
                // 7 to the name held by role 9 of the same owner is rejected.
                strSql = "select owner_id from role where owner_id=" + gVar.gstrOwnerID + " and role_name=" + gFun.SngQuote(strRoleName) + " and role_id!=" + mstrRoleID;
            }

            // A true result from MysqlClass.ExistedData is treated as a name clash, and validation
            // fails after the message.
            if (MysqlClass.ExistedData(strSql))
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("11805"));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Saves the form as one role row. Every permission starts as a local 0 and becomes 1 only
        /// if its checkbox is ticked. For most flags, the module master checkbox above it must be
        /// ticked too. The flags are then joined into a single INSERT in add mode, or an UPDATE
        /// keyed by role id and owner otherwise. A successful write raises the role refresh flag.
        /// Any exception, including one from IsValid, is shown in a message box.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSql;
            // Flags are ints because they are written into the SQL as the digits 0 and 1. Since
            // every local starts at 0, leaving a module unticked stores 0 for all of its
            // sub-permissions, whatever the boxes inside its hidden panel show.
            int intViewCost = 0;
            int intViewProfit = 0;

            int intEditVoucherCreatedByOthers = 0;
            
            // Edit sales prices and below-limit sales sit outside the sales module check.
            // Below-limit still depends on edit sales prices, as set further down.
            int intEditSalesPrices = 0;
            int intAllowBelowLimitPriceSales = 0;
            int intSalesM = 0;
            
            int intViewCustomer = 0;
            int intAddCustomer = 0;
            int intEditCustomer = 0;
            int intDeleteCustomer = 0;
            int intImportCustomer = 0;
            int intExportCustomer = 0;
            
            int intViewSq = 0;
            int intAddSq = 0;
            int intEditSq = 0;
            int intDeleteSq = 0;
            int intPrintSq = 0;
            
            int intViewSqListSummary = 0;
            int intExportSqList = 0;
          
            int intViewSalesOrder = 0;
            int intAddSalesOrder = 0;
            int intEditSalesOrder = 0;
            int intDeleteSalesOrder = 0;
            int intPrintSalesOrder = 0;
            
            int intViewSoListSummary = 0;
            int intExportSoList = 0;

            // The follow-up flags are read inside the sales block even when spSalesOrderFollowUp
            // is collapsed, so a ticked but hidden box is still saved as 1.
            int intViewSalesOrderFollowUp = 0;
            int intExportSalesOrderFollowUp = 0;

            int intViewSalesBill = 0;
            int intAddSalesBill = 0;
            int intEditSalesBill = 0;
            int intDeleteSalesBill = 0;
            int intPrintSalesBill = 0;
            
            int intViewSbListSummary = 0;
            int intExportSbList = 0;
         
            // Sales details flags go to the sales_details_view and sales_details_export columns,
            // which appear near the end of the INSERT column list rather than with the other sales
            // columns.
            int intViewSalesDetails = 0;
            int intExportSalesDetails = 0;
            
            int intViewSSByGoods = 0;
            int intExportSSByGoods = 0;

            int intViewSalesPerformance = 0;
            int intExportSalesPerformance = 0;
            
            int intViewPicking = 0;
            int intPrintPicking = 0;
            int intReceiveMoneyInBatch = 0;

            int intPurchaseM = 0;
            
            int intViewSupplier = 0;
            int intAddSupplier = 0;
            int intEditSupplier = 0;
            int intDeleteSupplier = 0;
            int intImportSupplier = 0;
            int intExportSupplier = 0;
           
            int intViewPO = 0;
            int intAddPO = 0;
            int intEditPO = 0;
            int intDeletePO = 0;
            int intPrintPO = 0;

            // These two flags are stored in the purchase_adviser_view and purchase_adviser_edit
            // columns, not in columns with po in their name.
            int intViewCreatePOFromSO = 0;
            int intAddPOFromSO = 0;

            int intViewPI = 0;
            int intAddPI = 0;
            int intEditPI = 0;
            int intDeletePI = 0;
            int intPrintPI = 0;
           
            int intViewPurchaseDetails = 0;
            int intExportPurchaseDetails = 0;

            int intInventory = 0;

            int intViewGoods = 0;
            int intAddGoods = 0;
            int intEditGoods = 0;
            int intDeleteGoods = 0;
            int intImportGoods = 0;           
            int intEditGoodsInBatch = 0;
            int intExportGoods = 0;
            // Stored as barcode_auto_gen and barcode_print, read in the inventory block even if
            // Permission collapsed these boxes.
            int intAutoGenBarcodeWhenAdd = 0;
            int intPrintBarcode = 0;


            int intViewGoodsCategory = 0;
            int intAddGoodsCategory = 0;
            int intEditGoodsCategory = 0;
            int intDeleteGoodsCategory = 0;

            // Inventory transfer flags are stored in the stock_transfer columns.
            int intViewInventoryTrans = 0;
            int intAddInventoryTrans = 0;
            int intEditInventoryTrans = 0;
            int intDeleteInventoryTrans = 0;
            int intPrintInventoryTrans = 0;

            int intViewStockCount = 0;
            int intAddStockCount = 0;
            int intEditStockCount = 0;
            int intDeleteStockCount = 0;
            int intImportStockCount = 0;
            int intExportStockCount = 0;

            int intViewInternalStockIn = 0;
            int intAddInternalStockIn = 0;
            int intEditInternalStockIn = 0;
            int intDeleteInternalStockIn = 0;
            int intPrintInternalStockIn = 0;

            int intViewInternalStockOut = 0;
            int intAddInternalStockOut = 0;
            int intEditInternalStockOut = 0;
            int intDeleteInternalStockOut= 0;
            int intPrintInternalStockOut = 0;

            // Inventory report flags are stored in the stock_statistics columns. The in/out
            // summary flags keep matching names.
            int intViewInventoryReport = 0;
            int intExportInventoryReport = 0;
            int intViewStockInOutSummaryReport = 0;
            int intExportStockInOutSummaryReport = 0;
           
            int intViewBatchNoList = 0;
            int intExportBatchNoList = 0;

            int intFundM = 0;

            int intViewReceipt = 0;
            int intAddReceipt = 0;
            int intEditReceipt = 0;
            int intDeleteReceipt = 0;
            int intPrintReceipt = 0;
            
            // Payment bill flags are stored in the payment columns, next to the receipt columns.
            int intViewPaymentBill = 0;
            int intAddPaymentBill = 0;
            int intEditPaymentBill = 0;
            int intDeletePaymentBill = 0;
            int intPrintPaymentBill = 0;

            int intViewCustomerStatement = 0;
            int intExportCustomerStatement = 0;
            int intViewCustomerDue = 0;
            int intExportCustomerDue = 0;
            
            int intViewSupplierStatement = 0;
            int intExportSupplierStatement = 0;
            int intViewSupplierDue = 0;
            int intExportSupplierDue = 0;

            int intViewIncome = 0;
            int intAddIncome = 0;
            int intEditIncome = 0;
            int intDeleteIncome = 0;

            int intViewExpense = 0;
            int intAddExpense = 0;
            int intEditExpense = 0;
            int intDeleteExpense = 0;

            int intViewRunningAccount = 0;
            int intExportRunningAccount = 0;


          
            int intSettings = 0;

            int intViewSysPara = 0;
            int intEditSysPara = 0;

            // Start letter flags are stored in the voucher_start_letters columns.
            int intViewStartLetters = 0;
            int intEditStartLetters = 0;

            int intViewUser = 0;
            int intAddUser = 0;
            int intEditUser = 0;
            int intDeleteUser = 0;

            int intViewCompanyInfo = 0;
            int intEditCompanyInfo = 0;
            int intEditPrintTemplateSettings = 0;


            int intViewWarehouse = 0;
            int intAddWarehouse = 0;
            int intEditWarehouse = 0;
            int intDeleteWarehouse = 0;

            int intViewCurrency = 0;
            int intAddCurrency = 0;
            int intEditCurrency = 0;
            int intDeleteCurrency = 0;

            int intViewUnit = 0;
            int intAddUnit = 0;
            int intEditUnit = 0;
            int intDeleteUnit = 0;

            int intViewSpec = 0;
            int intAddSpec = 0;
            int intEditSpec = 0;
            int intDeleteSpec = 0;

            int intViewDeliveryMethods = 0;
            int intAddDeliveryMethods = 0;
            int intEditDeliveryMethods = 0;
            int intDeleteDeliveryMethods = 0;

            int intViewDeliveryStatus = 0;
            int intAddDeliveryStatus = 0;
            int intEditDeliveryStatus = 0;
            int intDeleteDeliveryStatus = 0;

            int intViewEmployee = 0;
            int intAddEmployee = 0;
            int intEditEmployee = 0;
            int intDeleteEmployee = 0;

            // The three EP flags are filled in the settings block below, yet the INSERT lists
            // their columns directly after enabled_sales_m. Their position in the column list and
            // in the value list must stay identical.
            int intViewEP = 0;
            int intEditEP = 0;
            int intDeleteEP = 0;

            int intViewPaymentTerms = 0;
            int intAddPaymentTerms = 0;
            int intEditPaymentTerms = 0;
            int intDeletePaymentTerms = 0;

            int intViewSA = 0;
            int intAddSA = 0;
            int intEditSA = 0;
            int intDeleteSA = 0;

            int intViewIncomeCategory = 0;
            int intAddIncomeCategory = 0;
            int intEditIncomeCategory = 0;
            int intDeleteIncomeCategory = 0;

            int intViewExpenseCategory = 0;
            int intAddExpenseCategory = 0;
            int intEditExpenseCategory = 0;
            int intDeleteExpenseCategory = 0;

            // Stored as can_recalculate_cost. Like view cost and view profit, it is read without
            // any module condition.
            int intRecalculateCost = 0;
            try
            {
                // MysqlClass.CloseCnn(false) is called first, before IsValid and the save
                // statement, both of which go through MysqlClass as well.
                MysqlClass.CloseCnn(false);


                // A failed validation has already shown its message, so the handler returns
                // without building or running any SQL.
                if (!IsValid())
                {
                    return;
                }

                // IsChecked is a nullable bool. Comparing with true counts both false and the
                // indeterminate null as unticked. These four flags are global and always taken
                // straight from their boxes.
                if (this.chkViewCost.IsChecked == true) intViewCost = 1;
                if (this.chkViewProfit.IsChecked == true) intViewProfit = 1;
                if (this.chkRecalculateCost.IsChecked == true) intRecalculateCost = 1;

                if (this.chkEditVoucherCreatedByOthers.IsChecked == true) intEditVoucherCreatedByOthers = 1;

                // Below-limit sales can be granted only together with editing sales prices. With
                // chkEditSalesPrices unticked, intAllowBelowLimitPriceSales stays 0 even if its
                // own box is ticked. The else branch only repeats the initial 0.
                if (this.chkEditSalesPrices.IsChecked == true)
                {
                    intEditSalesPrices = 1;

                    if (this.chkAllowBelowLimitPriceSales.IsChecked == true)
                    {
                        intAllowBelowLimitPriceSales = 1;
                    }
                }
                else
                {
                    intEditSalesPrices= 0;
                }

                // Everything in this block is saved only while the sales module box is ticked.
                // Example: chkSalesM off and chkViewSq on still writes sq_view as 0, and the same
                // holds for every flag up to chkReceiveMoneyInBatch.
                if (this.chkSalesM.IsChecked == true)
                {
                    intSalesM = 1;

                    if (this.chkViewCustomer.IsChecked == true) intViewCustomer = 1;
                    if (this.chkAddCustomer.IsChecked == true) intAddCustomer = 1;
                    if (this.chkEditCustomer.IsChecked == true) intEditCustomer = 1;
                    if (this.chkDeleteCustomer.IsChecked == true) intDeleteCustomer = 1;
                    if (this.chkImportCustomer.IsChecked == true) intImportCustomer = 1;
                    if (this.chkExportCustomer.IsChecked == true) intExportCustomer = 1;
                    if (this.chkViewSq.IsChecked == true) intViewSq = 1;
                    if (this.chkAddSq.IsChecked == true) intAddSq = 1;
                    if (this.chkEditSq.IsChecked == true) intEditSq = 1;
                    if (this.chkDeleteSq.IsChecked == true) intDeleteSq = 1;
                    if (this.chkPrintSq.IsChecked == true) intPrintSq = 1;
                    // Exporting the quotation list requires its summary view. Summary off with
                    // export on gives sq_list_export 0. This matches the handlers that hide
                    // chkExportSqList while the summary is unticked.
                    if (this.chkViewSqListSummary.IsChecked == true)
                    {
                        intViewSqListSummary = 1;
                        if (this.chkExportSqList.IsChecked == true) intExportSqList = 1;
                    }
                    if (this.chkViewSalesOrder.IsChecked == true) intViewSalesOrder = 1;
                    if (this.chkAddSalesOrder.IsChecked == true) intAddSalesOrder = 1;
                    if (this.chkEditSalesOrder.IsChecked == true) intEditSalesOrder = 1;
                    if (this.chkDeleteSalesOrder.IsChecked == true) intDeleteSalesOrder = 1;
                    if (this.chkPrintSalesOrder.IsChecked == true) intPrintSalesOrder = 1;
                    // Same rule for sales orders: so_list_export can be 1 only when
                    // so_summary_view is 1.
                    if (this.chkViewSoListSummary.IsChecked == true)
                    {
                        intViewSoListSummary = 1;
                        if (this.chkExportSoList.IsChecked == true) intExportSoList = 1;
                    }
                    // Unlike the summary exports, follow-up export has no dependency on follow-up
                    // view here. The two are saved independently.
                    if (this.chkViewSalesOrderFollowUp.IsChecked == true) intViewSalesOrderFollowUp = 1;
                    if (this.chkExportSalesOrderFollowUp.IsChecked == true) intExportSalesOrderFollowUp = 1;
                    if (this.chkViewSalesBill.IsChecked == true) intViewSalesBill = 1;
                    if (this.chkAddSalesBill.IsChecked == true) intAddSalesBill = 1;
                    if (this.chkEditSalesBill.IsChecked == true) intEditSalesBill = 1;
                    if (this.chkDeleteSalesBill.IsChecked == true) intDeleteSalesBill = 1;
                    if (this.chkPrintSalesBill.IsChecked == true) intPrintSalesBill = 1;
                    // Same summary-then-export rule for sales bills, kept in the UI by
                    // chkViewSummarySb_Checked and chkViewSummarySb_Unchecked.
                    if (this.chkViewSbListSummary.IsChecked == true)
                    {
                        intViewSbListSummary = 1;
                        if (this.chkExportSbList.IsChecked == true) intExportSbList = 1;
                    }                    
                    // Read whatever visibility InitCtrls gave spSalesDetails. LoadRole clears
                    // these boxes when that panel is hidden, so a loaded role normally saves 0 in
                    // that case.
                    if (this.chkViewSalesDetails.IsChecked == true) intViewSalesDetails = 1;
                    if (this.chkExportSalesDetails.IsChecked == true) intExportSalesDetails = 1;
                    if (this.chkViewSSByGoods.IsChecked == true) intViewSSByGoods = 1;
                    if (this.chkExportSSByGoods.IsChecked == true) intExportSSByGoods = 1;         
                    if (this.chkViewSalesPerformance.IsChecked == true) intViewSalesPerformance = 1;
                    if (this.chkExportSalesPerformance.IsChecked == true) intExportSalesPerformance = 1;
                    if (this.chkViewPicking.IsChecked == true) intViewPicking = 1;
                    if (this.chkPrintPicking.IsChecked == true) intPrintPicking = 1;
                    if (this.chkReceiveMoneyInBatch.IsChecked == true) intReceiveMoneyInBatch = 1;
                }

                // Purchase permissions, all gated by the purchase module box in the same way as
                // sales.
                if (this.chkPurchaseM.IsChecked == true)
                {
                    intPurchaseM = 1;

                    if (this.chkViewSupplier.IsChecked == true) intViewSupplier = 1;
                    if (this.chkAddSupplier.IsChecked == true) intAddSupplier = 1;
                    if (this.chkEditSupplier.IsChecked == true) intEditSupplier = 1;
                    if (this.chkDeleteSupplier.IsChecked == true) intDeleteSupplier = 1;
                    if (this.chkImportSupplier.IsChecked == true) intImportSupplier = 1;
                    if (this.chkExportSupplier.IsChecked == true) intExportSupplier = 1;
                    if (this.chkViewPO.IsChecked == true) intViewPO = 1;
                    if (this.chkAddPO.IsChecked == true) intAddPO = 1;
                    if (this.chkEditPO.IsChecked == true) intEditPO = 1;
                    if (this.chkDeletePO.IsChecked == true) intDeletePO = 1;
                    if (this.chkPrintPO.IsChecked == true) intPrintPO = 1;

                    // No view-before-add rule is applied at save time. chkAddPOFromSO_Checked
                    // keeps the pair consistent in the UI, and LoadRole restores the add flag only
                    // when the view flag is 1.
                    if (this.chkViewCreatePOFromSO.IsChecked == true) intViewCreatePOFromSO = 1;
                    if (this.chkAddPOFromSO.IsChecked == true) intAddPOFromSO = 1;

                    if (this.chkViewPI.IsChecked == true) intViewPI = 1;
                    if (this.chkAddPI.IsChecked == true) intAddPI = 1;
                    if (this.chkEditPI.IsChecked == true) intEditPI = 1;
                    if (this.chkDeletePI.IsChecked == true) intDeletePI = 1;
                    if (this.chkPrintPI.IsChecked == true) intPrintPI = 1;

                    if (this.chkViewPurchaseDetails.IsChecked == true) intViewPurchaseDetails = 1;
                    if (this.chkExportPurchaseDetails.IsChecked == true) intExportPurchaseDetails = 1;
                }

                // Inventory permissions, gated by chkInventory. They include goods, goods
                // categories, transfers, stock counts, internal stock in and out, reports and
                // batch numbers.
                if (this.chkInventory.IsChecked == true)
                {
                    intInventory = 1;

                    if (this.chkViewGoods.IsChecked == true) intViewGoods = 1;
                    if (this.chkAddGoods.IsChecked == true) intAddGoods = 1;
                    if (this.chkEditGoods.IsChecked == true) intEditGoods= 1;
                    if (this.chkDeleteGoods.IsChecked == true) intDeleteGoods= 1;
                    if (this.chkImportGoods.IsChecked == true) intImportGoods = 1;         
                    if (this.chkEditGoodsInBatch.IsChecked == true) intEditGoodsInBatch = 1;
                    if (this.chkExportGoods.IsChecked == true) intExportGoods = 1;
                    // Barcode flags are read even when Permission collapsed their boxes because
                    // barcodes are disabled. Visibility does not enter into the value saved.
                    if (this.chkAutoGenBarcode_Add.IsChecked == true) intAutoGenBarcodeWhenAdd = 1;
                    if (this.chkPrintBarcode.IsChecked == true) intPrintBarcode = 1;
                    if (this.chkViewGoodsCategory.IsChecked == true) intViewGoodsCategory = 1;
                    if (this.chkAddGoodsCategory.IsChecked == true) intAddGoodsCategory = 1;
                    if (this.chkEditGoodsCategory.IsChecked == true) intEditGoodsCategory = 1;
                    if (this.chkDeleteGoodsCategory.IsChecked == true) intDeleteGoodsCategory = 1;

                    if (this.chkViewInventoryTrans.IsChecked == true) intViewInventoryTrans = 1;
                    if (this.chkAddInventoryTrans.IsChecked == true) intAddInventoryTrans = 1;
                    if (this.chkEditInventoryTrans.IsChecked == true) intEditInventoryTrans = 1;
                    if (this.chkDeleteInventoryTrans.IsChecked == true) intDeleteInventoryTrans = 1;
                    if (this.chkPrintInventoryTrans.IsChecked == true) intPrintInventoryTrans = 1;

                    if (this.chkViewStockCount.IsChecked == true) intViewStockCount = 1;
                    if (this.chkAddStockCount.IsChecked == true) intAddStockCount = 1;
                    if (this.chkEditStockCount.IsChecked == true) intEditStockCount = 1;
                    if (this.chkDeleteStockCount.IsChecked == true) intDeleteStockCount = 1;
                    // chkImprotStockCount is the checkbox whose value is stored as
                    // stock_count_import.
                    if (this.chkImprotStockCount.IsChecked == true) intImportStockCount = 1;
                    if (this.chkExportStockCount.IsChecked == true) intExportStockCount = 1;

                    if (this.chkViewInternalStockIn.IsChecked == true) intViewInternalStockIn = 1;
                    if (this.chkAddInternalStockIn.IsChecked == true) intAddInternalStockIn = 1;
                    if (this.chkEditInternalStockIn.IsChecked == true) intEditInternalStockIn = 1;
                    if (this.chkDeleteInternalStockIn.IsChecked == true) intDeleteInternalStockIn = 1;
                    if (this.chkPrintInternalStockIn.IsChecked == true) intPrintInternalStockIn = 1;

                    if (this.chkViewInternalStockOut.IsChecked == true) intViewInternalStockOut = 1;
                    if (this.chkAddInternalStockOut.IsChecked == true) intAddInternalStockOut = 1;
                    if (this.chkEditInternalStockOut.IsChecked == true) intEditInternalStockOut = 1;
                    if (this.chkDeleteInternalStockOut.IsChecked == true) intDeleteInternalStockOut = 1;
                    if (this.chkPrintInternalStockOut.IsChecked == true) intPrintInternalStockOut = 1;

                    if (this.chkViewInventoryReport.IsChecked == true) intViewInventoryReport = 1;
                    if (this.chkExportInventoryReport.IsChecked == true) intExportInventoryReport = 1;
                    if (this.chkViewStockInOutSummaryReport.IsChecked == true) intViewStockInOutSummaryReport = 1;
                    if (this.chkExportStockInOutSummaryReport.IsChecked == true) intExportStockInOutSummaryReport = 1;
                    

                    // Batch-number flags are saved even when the batch-number section is collapsed
                    // by the EnabledBatchNo parameter.
                    if (this.chkViewBatchNoList.IsChecked == true) intViewBatchNoList = 1;
                    if (this.chkExportBatchNoList.IsChecked == true) intExportBatchNoList = 1;

                }

                // Fund permissions, gated by chkFundM. They cover receipts, payment bills,
                // statements, dues, income, expense and the running account.
                if (this.chkFundM.IsChecked == true)
                {
                    intFundM = 1;

                    if (this.chkViewReceipt.IsChecked == true) intViewReceipt = 1;
                    if (this.chkAddReceipt.IsChecked == true) intAddReceipt = 1;
                    if (this.chkEditReceipt.IsChecked == true) intEditReceipt = 1;
                    if (this.chkDeleteReceipt.IsChecked == true) intDeleteReceipt = 1;
                    if (this.chkPrintReceipt.IsChecked == true) intPrintReceipt = 1;
                    if (this.chkViewPaymentBill.IsChecked == true) intViewPaymentBill = 1;
                    if (this.chkAddPaymentBill.IsChecked == true) intAddPaymentBill = 1;
                    if (this.chkEditPaymentBill.IsChecked == true) intEditPaymentBill = 1;
                    if (this.chkDeletePaymentBill.IsChecked == true) intDeletePaymentBill = 1;
                    if (this.chkPrintPaymentBill.IsChecked == true) intPrintPaymentBill = 1;

                    if (this.chkViewCustomerStatement.IsChecked == true) intViewCustomerStatement = 1;
                    if (this.chkExportCustomerStatement.IsChecked == true) intExportCustomerStatement = 1;
                    if (this.chkViewCustomerDue.IsChecked == true) intViewCustomerDue = 1;
                    if (this.chkExportCustomerDue.IsChecked == true) intExportCustomerDue = 1;
                    
                    // Nothing here links these flags to intViewCost. That link lives in
                    // chkViewCost_Unchecked and in LoadRole, which untick and disable both boxes
                    // whenever view cost is off.
                    if (this.chkViewSupplierStatement.IsChecked == true) intViewSupplierStatement = 1;
                    if (this.chkExportSupplierStatement.IsChecked == true) intExportSupplierStatement = 1;
                    if (this.chkViewSupplierDue.IsChecked == true) intViewSupplierDue = 1;
                    if (this.chkExportSupplierDue.IsChecked == true) intExportSupplierDue = 1;

                    if (this.chkViewIncome.IsChecked == true) intViewIncome = 1;
                    if (this.chkAddIncome.IsChecked == true) intAddIncome = 1;
                    if (this.chkEditIncome.IsChecked == true) intEditIncome= 1;
                    if (this.chkDeleteIncome.IsChecked == true) intDeleteIncome= 1;

                    if (this.chkViewExpense.IsChecked == true) intViewExpense = 1;
                    if (this.chkAddExpense.IsChecked == true) intAddExpense = 1;
                    if (this.chkEditExpense.IsChecked == true) intEditExpense = 1;
                    if (this.chkDeleteExpense.IsChecked == true) intDeleteExpense = 1;

                    if (this.chkViewRunningAccount.IsChecked == true) intViewRunningAccount = 1;
                    if (this.chkExportRunningAccount.IsChecked == true) intExportRunningAccount = 1;
                }



                // Settings permissions, gated by chkSettings. They also carry the EP flags, the
                // reference-data lists and print template editing.
                if (this.chkSettings.IsChecked == true)
                {
                    intSettings = 1;

                    if (this.chkViewSysPara.IsChecked == true) intViewSysPara = 1;
                    if (this.chkEditSysPara.IsChecked == true) intEditSysPara = 1;

                    if (this.chkViewCompanyInfo.IsChecked == true) intViewCompanyInfo = 1;
                    if (this.chkEditCompanyInfo.IsChecked == true) intEditCompanyInfo = 1;

                    if (this.chkViewStartLetters.IsChecked == true) intViewStartLetters = 1;
                    if (this.chkEditStartLetters.IsChecked == true) intEditStartLetters = 1;


                    if (this.chkViewUser.IsChecked == true) intViewUser = 1;
                    if (this.chkAddUser.IsChecked == true) intAddUser = 1;
                    if (this.chkEditUser.IsChecked == true) intEditUser = 1;
                    if (this.chkDeleteUser.IsChecked == true) intDeleteUser = 1;

                    // Saved as print_template_edit, the last column of both the INSERT and the
                    // UPDATE.
                    if (this.chkEditPrintTemplateSettings.IsChecked == true) intEditPrintTemplateSettings = 1;

                    if (this.chkViewEP.IsChecked == true) intViewEP = 1;
                    if (this.chkEditEP.IsChecked == true) intEditEP = 1;
                    if (this.chkDeleteEP.IsChecked == true) intDeleteEP = 1;

                    if (this.chkViewWarehouse.IsChecked == true) intViewWarehouse= 1;
                    if (this.chkAddWarehouse.IsChecked == true) intAddWarehouse = 1;
                    if (this.chkEditWarehouse.IsChecked == true) intEditWarehouse = 1;
                    if (this.chkDeleteWarehouse.IsChecked == true) intDeleteWarehouse = 1;

                    // Add and delete currency are read even when Permission collapsed them for the
                    // edition. When loading, LoadRole unticks them in that case, so they normally
                    // save as 0 there.
                    if (this.chkViewCurrency.IsChecked == true) intViewCurrency = 1;
                    if (this.chkAddCurrency.IsChecked == true) intAddCurrency = 1;
                    if (this.chkEditCurrency.IsChecked == true) intEditCurrency = 1;
                    if (this.chkDeleteCurrency.IsChecked == true) intDeleteCurrency = 1;

                    if (this.chkViewUnit.IsChecked == true) intViewUnit = 1;
                    if (this.chkAddUnit.IsChecked == true) intAddUnit = 1;
                    if (this.chkEditUnit.IsChecked == true) intEditUnit = 1;
                    if (this.chkDeleteUnit.IsChecked == true) intDeleteUnit = 1;

                    if (this.chkViewSpec.IsChecked == true) intViewSpec= 1;
                    if (this.chkAddSpec.IsChecked == true) intAddSpec = 1;
                    if (this.chkEditSpec.IsChecked == true) intEditSpec = 1;
                    if (this.chkDeleteSpec.IsChecked == true) intDeleteSpec = 1;

                    if (this.chkViewDeliveryMethods.IsChecked == true) intViewDeliveryMethods = 1;
                    if (this.chkAddDeliveryMethods.IsChecked == true) intAddDeliveryMethods= 1;
                    if (this.chkEditDeliveryMethods.IsChecked == true) intEditDeliveryMethods = 1;
                    if (this.chkDeleteDeliveryMethods.IsChecked == true) intDeleteDeliveryMethods = 1;

                    if (this.chkViewDeliveryStatus.IsChecked == true) intViewDeliveryStatus= 1;
                    if (this.chkAddDeliveryStatus.IsChecked == true) intAddDeliveryStatus = 1;
                    if (this.chkEditDeliveryStatus.IsChecked == true) intEditDeliveryStatus = 1;
                    if (this.chkDeleteDeliveryStatus.IsChecked == true) intDeleteDeliveryStatus = 1;

                    if (this.chkViewEmployee.IsChecked == true) intViewEmployee = 1;
                    if (this.chkAddEmployee.IsChecked == true) intAddEmployee = 1;
                    if (this.chkEditEmployee.IsChecked == true) intEditEmployee= 1;
                    if (this.chkDeleteEmployee.IsChecked == true) intDeleteEmployee= 1;

                    if (this.chkViewSA.IsChecked == true) intViewSA = 1;
                    if (this.chkAddSA.IsChecked == true) intAddSA = 1;
                    if (this.chkEditSA.IsChecked == true) intEditSA= 1;
                    if (this.chkDeleteSA.IsChecked == true) intDeleteSA = 1;

                    if (this.chkViewPaymentTerms.IsChecked == true) intViewPaymentTerms= 1;
                    if (this.chkAddPaymentTerms.IsChecked == true) intAddPaymentTerms = 1;
                    if (this.chkEditPaymentTerms.IsChecked == true) intEditPaymentTerms= 1;
                    if (this.chkDeletePaymentTerms.IsChecked == true) intDeletePaymentTerms= 1;

                    if (this.chkViewIncomeCategory.IsChecked == true) intViewIncomeCategory = 1;
                    if (this.chkAddIncomeCategory.IsChecked == true) intAddIncomeCategory = 1;
                    if (this.chkEditIncomeCategory.IsChecked == true) intEditIncomeCategory = 1;
                    if (this.chkDeleteIncomeCategory.IsChecked == true) intDeleteIncomeCategory = 1;

                    if (this.chkViewExpenseCategory.IsChecked == true) intViewExpenseCategory = 1;
                    if (this.chkAddExpenseCategory.IsChecked == true) intAddExpenseCategory = 1;
                    if (this.chkEditExpenseCategory.IsChecked == true) intEditExpenseCategory= 1;
                    if (this.chkDeleteExpenseCategory.IsChecked == true) intDeleteExpenseCategory= 1;
                }

                // Add mode creates a new row for the current owner. Any other mode overwrites the
                // row whose id is mstrRoleID.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // The column list and the value list are two separate concatenations that must
                    // keep the same count and order. Adding a permission means inserting a column
                    // and its value at matching positions. Example: columns begin owner_id,
                    // role_name, description, view_cost, view_profit, edit_other_voucher,
                    // enabled_sales_m, ep_view. Values begin gstrOwnerID, the quoted name, the
                    // quoted description, intViewCost, intViewProfit,
                    // intEditVoucherCreatedByOthers, intSalesM, intViewEP. Name and description
                    // pass through gFun.SngQuote, and every other value is a 0 or 1 ToString.
                    strSql = "INSERT INTO role (owner_id,role_name,description,view_cost, view_profit, edit_other_voucher, enabled_sales_m,ep_view, ep_edit, ep_delete,"+
                        "sq_view, sq_add, sq_edit, sq_delete, sq_print, sq_summary_view, sq_list_export,"+
                        "so_view, so_add, so_edit, so_delete, so_print, so_summary_view, so_list_export,"+
                        "sb_view, sb_add, sb_edit, sb_delete, sb_print, sb_summary_view, sb_list_export,"+
                        "allow_below_limit_price_sales, edit_sales_prices, picking_view, picking_print, receive_money_in_batch,"+
                        "sales_statistics_by_goods_view, sales_statistics_by_goods_export, sales_performance_view, sales_performance_export,"+
                        "enabled_purchase_m, po_view, po_add, po_edit, po_delete, po_print,"+
                        "purchase_adviser_view, purchase_adviser_edit,"+
                        "pi_view, pi_add, pi_edit, pi_delete, pi_print, enabled_inventory_m,"+
                        "purchase_details_view, purchase_details_export,"+
                        "stock_transfer_view, stock_transfer_add, stock_transfer_edit, stock_transfer_delete, stock_transfer_print,"+
                        "internal_stockin_view, internal_stockin_add, internal_stockin_edit, internal_stockin_delete, internal_stockin_print,"+
                        "internal_stockout_view, internal_stockout_add, internal_stockout_edit, internal_stockout_delete, internal_stockout_print,"+
                        "stock_count_view, stock_count_add, stock_count_edit, stock_count_delete, stock_count_import, stock_count_export,"+
                        "stock_statistics_view, stock_statistics_export,"+
                        "stock_in_out_summary_report_view, stock_in_out_summary_report_export,"+
                        "batch_no_list_view, batch_no_list_export,"+
                        "enabled_fund_m, receipt_view, receipt_add, receipt_edit, receipt_delete, receipt_print,"+
                        "payment_view, payment_add, payment_edit, payment_delete, payment_print,"+
                        "customer_statement_view, customer_statement_export, supplier_statement_view, supplier_statement_export,"+
                        "customer_due_view, customer_due_export, supplier_due_view, supplier_due_export,"+
                        "running_account_view, running_account_export,"+
                        "warehouse_view, warehouse_add, warehouse_edit, warehouse_delete,"+
                        "currency_view, currency_add, currency_edit, currency_delete,"+
                        "goods_view, goods_add, goods_edit, goods_delete, goods_import, goods_modify_in_batch_when_import, goods_export, barcode_auto_gen, barcode_print,"+
                        "goods_category_view, goods_category_add, goods_category_edit, goods_category_delete,"+
                        "unit_view, unit_add, unit_edit, unit_delete,"+
                        "spec_view, spec_add, spec_edit, spec_delete,"+
                        "customer_view, customer_add, customer_edit, customer_delete, customer_import, customer_export,"+
                        "supplier_view, supplier_add, supplier_edit, supplier_delete, supplier_import, supplier_export,"+
                        "employee_view, employee_add, employee_edit, employee_delete,"+
                        "sa_view, sa_add, sa_edit, sa_delete,"+
                        "payment_terms_view, payment_terms_add, payment_terms_edit, payment_terms_delete,"+
                        "income_category_view, income_category_add, income_category_edit, income_category_delete,"+
                        "expense_category_view, expense_category_add, expense_category_edit, expense_category_delete,"+
                        "income_view, income_add, income_edit, income_delete,"+
                        "expense_view, expense_add, expense_edit, expense_delete,"+
                        "enabled_settings_m, sys_para_view, sys_para_edit,"+
                        "company_info_view, company_info_edit,"+
                        "voucher_start_letters_view, voucher_start_letters_edit,"+
                        "user_view, user_add, user_edit, user_delete,"+
                        "sales_details_view, sales_details_export,can_recalculate_cost,"+
                        "delivery_methods_view, delivery_methods_add, delivery_methods_edit, delivery_methods_delete,"+
                        "delivery_status_view, delivery_status_add, delivery_status_edit, delivery_status_delete,"+
                        "so_follow_up_view, so_follow_up_export, print_template_edit) VALUES (" +
                        gVar.gstrOwnerID + "," + gFun.SngQuote(this.txtRoleName.Text) + "," + gFun.SngQuote(this.txtDescription.Text) + "," + intViewCost.ToString() +
                        ", " + intViewProfit.ToString() + ", " + intEditVoucherCreatedByOthers.ToString() + ", " + intSalesM.ToString() + "," +
                        intViewEP.ToString() +
                        ", " + intEditEP.ToString() +
                        ", " + intDeleteEP.ToString() + "," +
                        intViewSq.ToString() + ", " + intAddSq.ToString() + ", " + intEditSq.ToString() + ", " + intDeleteSq.ToString() + ", " + intPrintSq.ToString() +
                        ", " + intViewSqListSummary.ToString() + ", " + intExportSqList.ToString() + "," +
                        intViewSalesOrder.ToString() + ", " + intAddSalesOrder.ToString() + ", " + intEditSalesOrder.ToString() + ", " + intDeleteSalesOrder.ToString()
                        + ", " + intPrintSalesOrder.ToString() + ", " + intViewSoListSummary.ToString() + ", " + intExportSoList.ToString() + "," +
                        intViewSalesBill.ToString() + ", " + intAddSalesBill.ToString() + ", " + intEditSalesBill.ToString() + ", " + intDeleteSalesBill.ToString()
                        + ", " + intPrintSalesBill.ToString() + ", " + intViewSbListSummary.ToString() + ", " + intExportSbList.ToString() + "," +
                        intAllowBelowLimitPriceSales.ToString() + ", " + intEditSalesPrices.ToString() + ", " + intViewPicking.ToString() + ", " + intPrintPicking.ToString() + ", " + intReceiveMoneyInBatch.ToString() + "," +
                        intViewSSByGoods.ToString() + ", " + intExportSSByGoods.ToString() + ", " + intViewSalesPerformance.ToString() + ", " + intExportSalesPerformance.ToString() + "," +
                        intPurchaseM.ToString() + ", " + intViewPO.ToString() + ", " + intAddPO.ToString() + ", " + intEditPO.ToString() + ", " + intDeletePO.ToString() + ", " + intPrintPO.ToString()
                            + "," + intViewCreatePOFromSO.ToString() + ", " + intAddPOFromSO.ToString() + "," +
                        intViewPI.ToString() + ", " + intAddPI.ToString() + ", " + intEditPI.ToString() + ", " + intDeletePI.ToString() + ", " + intPrintPI.ToString() + ", " + intInventory.ToString() + "," +
                        intViewPurchaseDetails.ToString() + ", " + intExportPurchaseDetails.ToString() + "," +
                        intViewInventoryTrans.ToString() + ", " + intAddInventoryTrans.ToString() + ", " + intEditInventoryTrans.ToString() + "," + intDeleteInventoryTrans.ToString() + ", " + intPrintInventoryTrans.ToString() + "," +
                        intViewInternalStockIn.ToString() + ", " + intAddInternalStockIn.ToString() + ", " + intEditInternalStockIn.ToString() + "," + intDeleteInternalStockIn.ToString() + ", " + intPrintInternalStockIn.ToString() + "," +
                        intViewInternalStockOut.ToString() + ", " + intAddInternalStockOut.ToString() + ", " + intEditInternalStockOut.ToString() + "," + intDeleteInternalStockOut.ToString() + ", " + intPrintInternalStockOut.ToString() + "," +
                        intViewStockCount.ToString() + ", " + intAddStockCount.ToString() + ", " + intEditStockCount.ToString() + "," + intDeleteStockCount.ToString() + "," + intImportStockCount.ToString() + "," + intExportStockCount.ToString() + "," +
                        intViewInventoryReport.ToString() + ", " + intExportInventoryReport.ToString() + "," + intViewStockInOutSummaryReport.ToString() + ", " + intExportStockInOutSummaryReport.ToString() + "," +
                        intViewBatchNoList.ToString() + ", " + intExportBatchNoList.ToString() + "," +
                        intFundM.ToString() + ", " + intViewReceipt.ToString() + ", " + intAddReceipt.ToString() + ", " + intEditReceipt.ToString() + ", " + intDeleteReceipt.ToString() + ", " + intPrintReceipt.ToString() + "," +
                        intViewPaymentBill.ToString() + ", " + intAddPaymentBill.ToString() + ", " + intEditPaymentBill.ToString() + ", " + intDeletePaymentBill.ToString() + ", " + intPrintPaymentBill.ToString() + "," +
                        intViewCustomerStatement.ToString() + ", " + intExportCustomerStatement.ToString() + ", " + intViewSupplierStatement.ToString() + ", " + intExportSupplierStatement.ToString() + "," +
                        intViewCustomerDue.ToString() + ", " + intExportCustomerDue.ToString() + ", " + intViewSupplierDue.ToString() + ", " + intExportSupplierDue.ToString() + "," +
                        intViewRunningAccount.ToString() + ", " + intExportRunningAccount.ToString() + "," +
                        intViewWarehouse.ToString() + ", " + intAddWarehouse.ToString() + ", " + intEditWarehouse.ToString() + ", " + intDeleteWarehouse.ToString() + "," +
                        intViewCurrency.ToString() + ", " + intAddCurrency.ToString() + ", " + intEditCurrency.ToString() + ", " + intDeleteCurrency.ToString() + "," +
                        intViewGoods.ToString() + ", " + intAddGoods.ToString() + ", " + intEditGoods.ToString() + ", " + intDeleteGoods.ToString() + ", " + intImportGoods.ToString() + "," +
                        intEditGoodsInBatch.ToString() + ", " + intExportGoods.ToString() + ", " + intAutoGenBarcodeWhenAdd.ToString() +
                        ", " + intPrintBarcode.ToString() + ", " +
                        intViewGoodsCategory.ToString() + ", " + intAddGoodsCategory.ToString() + ", " + intEditGoodsCategory.ToString() + ", " + intDeleteGoodsCategory.ToString() + "," +
                        intViewUnit.ToString() + ", " + intAddUnit.ToString() + ", " + intEditUnit.ToString() + ", " + intDeleteUnit.ToString() + "," +
                        intViewSpec.ToString() + ", " + intAddSpec.ToString() + "," + intEditSpec.ToString() + ", " + intDeleteSpec.ToString() + "," +
                        intViewCustomer.ToString() + ", " + intAddCustomer.ToString() + ", " + intEditCustomer.ToString() + ", " + intDeleteCustomer.ToString() + ", " + intImportCustomer.ToString() + ", " + intExportCustomer.ToString() + "," +
                        intViewSupplier.ToString() + ", " + intAddSupplier.ToString() + ", " + intEditSupplier.ToString() + ", " + intDeleteSupplier.ToString() + ", " + intImportSupplier.ToString() + ", " + intExportSupplier.ToString() + "," +
                        intViewEmployee.ToString() + ", " + intAddEmployee.ToString() + ", " + intEditEmployee.ToString() + ", " + intDeleteEmployee.ToString() + "," +
                        intViewSA.ToString() + ", " + intAddSA.ToString() + ", " + intEditSA.ToString() + ", " + intDeleteSA.ToString() + "," +
                        intViewPaymentTerms.ToString() + ", " + intAddPaymentTerms.ToString() + ", " + intEditPaymentTerms.ToString() + ", " + intDeletePaymentTerms.ToString() + "," +
                        intViewIncomeCategory.ToString() + ", " + intAddIncomeCategory.ToString() + ", " + intEditIncomeCategory.ToString() + ", " + intDeleteIncomeCategory.ToString() + "," +
                        intViewExpenseCategory.ToString() + ", " + intAddExpenseCategory.ToString() + ", " + intEditExpenseCategory.ToString() + ", " + intDeleteExpenseCategory.ToString() + "," +
                        intViewIncome.ToString() + ", " + intAddIncome.ToString() + ", " + intEditIncome.ToString() + ", " + intDeleteIncome.ToString() + "," +
                        intViewExpense.ToString() + ", " + intAddExpense.ToString() + ", " + intEditExpense.ToString() + ", " + intDeleteExpense.ToString() + "," +
                        intSettings.ToString() + ", " + intViewSysPara.ToString() + ", " + intEditSysPara.ToString() + "," +
                        intViewCompanyInfo.ToString() + ", " + intEditCompanyInfo.ToString() + "," + intViewStartLetters.ToString() + ", " + intEditStartLetters.ToString() + "," +
                        intViewUser.ToString() + ", " + intAddUser.ToString() + ", " + intEditUser.ToString() + ", " + intDeleteUser.ToString() + "," +
                        intViewSalesDetails.ToString() + ", " + intExportSalesDetails.ToString() + "," +
                        intRecalculateCost.ToString() + "," +
                        intViewDeliveryMethods.ToString() + ", " + intAddDeliveryMethods.ToString() + ", " + intEditDeliveryMethods.ToString() + ", " + intDeleteDeliveryMethods.ToString() + "," +
                        intViewDeliveryStatus.ToString() + ", " + intAddDeliveryStatus.ToString() + ", " + intEditDeliveryStatus.ToString() + ", " + intDeleteDeliveryStatus.ToString() + "," +
                        intViewSalesOrderFollowUp.ToString() + ", " + intExportSalesOrderFollowUp.ToString() + "," +
                        intEditPrintTemplateSettings.ToString() + ");";

                }
                else
                {
                    // Each column is set by name, so order does not matter here, but every column
                    // set by the INSERT needs its own name=value pair too. A new permission must
                    // therefore be added to the INSERT, this UPDATE, and LoadRole's reads. The
                    // WHERE clause limits the write to role mstrRoleID of owner gstrOwnerID, and
                    // neither id is changed.
                    strSql = "update role set view_cost=" + intViewCost.ToString() + ",role_name=" + gFun.SngQuote(this.txtRoleName.Text) + ",description=" + gFun.SngQuote(this.txtDescription.Text) + ",view_profit=" + intViewProfit.ToString() +
                        ",edit_other_voucher=" + intEditVoucherCreatedByOthers.ToString() + ",enabled_sales_m=" + intSalesM.ToString() + ",ep_view=" + intViewEP.ToString() +
                        ",ep_edit=" + intEditEP.ToString() + ",ep_delete=" + intDeleteEP.ToString() +
                        ",sq_view=" + intViewSq.ToString() + ",sq_add=" + intAddSq.ToString() + ",sq_edit=" + intEditSq.ToString() + ",sq_delete=" + intDeleteSq.ToString() + ",sq_print=" + intPrintSq.ToString() +
                        ",sq_summary_view=" + intViewSqListSummary.ToString() + ",sq_list_export=" + intExportSqList.ToString() +
                        ",so_view=" + intViewSalesOrder.ToString() + ",so_add=" + intAddSalesOrder.ToString() + ",so_edit=" + intEditSalesOrder.ToString() + ",so_delete=" + intDeleteSalesOrder.ToString()
                        + ",so_print=" + intPrintSalesOrder.ToString() + ",so_summary_view=" + intViewSoListSummary.ToString() + ",so_list_export=" + intExportSoList.ToString() +
                        ",sb_view=" + intViewSalesBill.ToString() + ",sb_add=" + intAddSalesBill.ToString() + ",sb_edit=" + intEditSalesBill.ToString() + ",sb_delete=" + intDeleteSalesBill.ToString()
                        + ",sb_print=" + intPrintSalesBill.ToString() + ",sb_summary_view=" + intViewSbListSummary.ToString() + ",sb_list_export=" + intExportSbList.ToString() +
                        ",allow_below_limit_price_sales=" + intAllowBelowLimitPriceSales.ToString() + ",edit_sales_prices=" + intEditSalesPrices.ToString() + ",picking_view=" + intViewPicking.ToString() + ",picking_print=" + intPrintPicking.ToString()
                        + ",receive_money_in_batch=" + intReceiveMoneyInBatch.ToString() +
                        ",sales_statistics_by_goods_view=" + intViewSSByGoods.ToString() + ",sales_statistics_by_goods_export=" + intExportSSByGoods.ToString() +
                        ",sales_performance_view=" + intViewSalesPerformance.ToString() + ",sales_performance_export=" + intExportSalesPerformance.ToString() +
                        ",enabled_purchase_m=" + intPurchaseM.ToString() + ",po_view=" + intViewPO.ToString() + ",po_add=" + intAddPO.ToString() + ",po_edit=" + intEditPO.ToString() + ",po_delete=" + intDeletePO.ToString() + ",po_print=" + intPrintPO.ToString()
                        + ",purchase_adviser_view=" + intViewCreatePOFromSO.ToString()+ ",purchase_adviser_edit=" + intAddPOFromSO.ToString() +
                        ",pi_view=" + intViewPI.ToString() + ",pi_add=" + intAddPI.ToString() + ",pi_edit=" + intEditPI.ToString() + ",pi_delete=" + intDeletePI.ToString() + ",pi_print=" + intPrintPI.ToString() + ",enabled_inventory_m=" + intInventory.ToString() +
                        ",purchase_details_view=" + intViewPurchaseDetails.ToString() + ",purchase_details_export=" + intExportPurchaseDetails.ToString() +
                        ",stock_transfer_view=" + intViewInventoryTrans.ToString() + ",stock_transfer_add=" + intAddInventoryTrans.ToString() + ",stock_transfer_edit=" + intEditInventoryTrans.ToString() + "," +
                        "stock_transfer_delete=" + intDeleteInventoryTrans.ToString() + ",stock_transfer_print=" + intPrintInventoryTrans.ToString() +
                        ",internal_stockin_view=" + intViewInternalStockIn.ToString() + ",internal_stockin_add=" + intAddInternalStockIn.ToString() + ",internal_stockin_edit=" + intEditInternalStockIn.ToString() + "," +
                        "internal_stockin_delete=" + intDeleteInternalStockIn.ToString() + ",internal_stockin_print=" + intPrintInternalStockIn.ToString() +
                        ",internal_stockout_view=" + intViewInternalStockOut.ToString() + ",internal_stockout_add=" + intAddInternalStockOut.ToString() + ",internal_stockout_edit=" + intEditInternalStockOut.ToString() + "," +
                        "internal_stockout_delete=" + intDeleteInternalStockOut.ToString() + ",internal_stockout_print=" + intPrintInternalStockOut.ToString() +
                        ",stock_count_view=" + intViewStockCount.ToString() + ",stock_count_add=" + intAddStockCount.ToString() + ",stock_count_edit=" + intEditStockCount.ToString() + "," +
                        "stock_count_delete=" + intDeleteStockCount.ToString() + ",stock_count_import=" + intImportStockCount.ToString() + ",stock_count_export=" + intExportStockCount.ToString() +
                        ",stock_statistics_view=" + intViewInventoryReport.ToString() + ",stock_statistics_export=" + intExportInventoryReport.ToString() +
                        ",stock_in_out_summary_report_view=" + intViewStockInOutSummaryReport.ToString() + ",stock_in_out_summary_report_export=" + intExportStockInOutSummaryReport.ToString() + "," +
                        "batch_no_list_view=" + intViewBatchNoList.ToString() + ",batch_no_list_export=" + intExportBatchNoList.ToString() +
                        ",enabled_fund_m=" + intFundM.ToString() + ",receipt_view=" + intViewReceipt.ToString() + ",receipt_add=" + intAddReceipt.ToString() + ",receipt_edit=" + intEditReceipt.ToString() + ",receipt_delete=" + intDeleteReceipt.ToString() + ",receipt_print=" + intPrintReceipt.ToString() +
                        ",payment_view=" + intViewPaymentBill.ToString() + ",payment_add=" + intAddPaymentBill.ToString() + ",payment_edit=" + intEditPaymentBill.ToString() + ",payment_delete=" + intDeletePaymentBill.ToString() + ",payment_print=" + intPrintPaymentBill.ToString() +
                        ",customer_statement_view=" + intViewCustomerStatement.ToString() + ",customer_statement_export=" + intExportCustomerStatement.ToString() + ",supplier_statement_view=" + intViewSupplierStatement.ToString() + "," +
                        "supplier_statement_export=" + intExportSupplierStatement.ToString() + ",customer_due_view=" + intViewCustomerDue.ToString() + ",customer_due_export=" + intExportCustomerDue.ToString() + "," +
                        "supplier_due_view=" + intViewSupplierDue.ToString() + ",supplier_due_export=" + intExportSupplierDue.ToString() +",running_account_view=" + intViewRunningAccount.ToString() + ",running_account_export=" + intExportRunningAccount.ToString() +
                        ",warehouse_view=" + intViewWarehouse.ToString() + ",warehouse_add=" + intAddWarehouse.ToString() + ",warehouse_edit=" + intEditWarehouse.ToString() + ",warehouse_delete=" + intDeleteWarehouse.ToString() +
                        ",currency_view=" + intViewCurrency.ToString() + ",currency_add=" + intAddCurrency.ToString() + ",currency_edit=" + intEditCurrency.ToString() + ",currency_delete=" + intDeleteCurrency.ToString() +
                        ",goods_view=" + intViewGoods.ToString() + ",goods_add=" + intAddGoods.ToString() + ",goods_edit=" + intEditGoods.ToString() + ",goods_delete=" + intDeleteGoods.ToString() + ",goods_import=" + intImportGoods.ToString() +
                        ",goods_modify_in_batch_when_import=" + intEditGoodsInBatch.ToString() + ",goods_export=" + intExportGoods.ToString() + ",barcode_auto_gen=" + intAutoGenBarcodeWhenAdd.ToString() +
                        ",barcode_print=" + intPrintBarcode.ToString() +
                        ",goods_category_view=" + intViewGoodsCategory.ToString() + ",goods_category_add=" + intAddGoodsCategory.ToString() + ",goods_category_edit=" + intEditGoodsCategory.ToString() + ",goods_category_delete=" + intDeleteGoodsCategory.ToString() +
                        ",unit_view=" + intViewUnit.ToString() + ",unit_add=" + intAddUnit.ToString() + ",unit_edit=" + intEditUnit.ToString() + ",unit_delete=" + intDeleteUnit.ToString() +
                        ",spec_view=" + intViewSpec.ToString() + ",spec_add=" + intAddSpec.ToString() + ",spec_edit=" + intEditSpec.ToString() + ",spec_delete=" + intDeleteSpec.ToString() +
                        ",customer_view=" + intViewCustomer.ToString() + ",customer_add=" + intAddCustomer.ToString() + ",customer_edit=" + intEditCustomer.ToString() + ",customer_delete=" + intDeleteCustomer.ToString() + ",customer_import=" + intImportCustomer.ToString() + ",customer_export=" + intExportCustomer.ToString() +
                        ",supplier_view=" + intViewSupplier.ToString() + ",supplier_add=" + intAddSupplier.ToString() + ",supplier_edit=" + intEditSupplier.ToString() + ",supplier_delete=" + intDeleteSupplier.ToString() + ",supplier_import=" + intImportSupplier.ToString() + ",supplier_export=" + intExportSupplier.ToString() +
                        ",employee_view=" + intViewEmployee.ToString() + ",employee_add=" + intAddEmployee.ToString() + ",employee_edit=" + intEditEmployee.ToString() + ",employee_delete=" + intDeleteEmployee.ToString() +
                        ",sa_view=" + intViewSA.ToString() + ",sa_add=" + intAddSA.ToString() + ",sa_edit=" + intEditSA.ToString() + ",sa_delete=" + intDeleteSA.ToString() +
                        ",payment_terms_view=" + intViewPaymentTerms.ToString() + ",payment_terms_add=" + intAddPaymentTerms.ToString() + ",payment_terms_edit=" + intEditPaymentTerms.ToString() + ",payment_terms_delete=" + intDeletePaymentTerms.ToString() +
                        ",income_category_view=" + intViewIncomeCategory.ToString() + ",income_category_add=" + intAddIncomeCategory.ToString() + ",income_category_edit=" + intEditIncomeCategory.ToString() + ",income_category_delete=" + intDeleteIncomeCategory.ToString() +
                        ",expense_category_view=" + intViewExpenseCategory.ToString() + ",expense_category_add=" + intAddExpenseCategory.ToString() + ",expense_category_edit=" + intEditExpenseCategory.ToString() + ",expense_category_delete=" + intDeleteExpenseCategory.ToString() +
                        ",income_view=" + intViewIncome.ToString() + ",income_add=" + intAddIncome.ToString() + ",income_edit=" + intEditIncome.ToString() + ",income_delete=" + intDeleteIncome.ToString() +
                        ",expense_view=" + intViewExpense.ToString() + ",expense_add=" + intAddExpense.ToString() + ",expense_edit=" + intEditExpense.ToString() + ",expense_delete=" + intDeleteExpense.ToString() +
                        ",enabled_settings_m=" + intSettings.ToString() + ",sys_para_view=" + intViewSysPara.ToString() + ",sys_para_edit=" + intEditSysPara.ToString() +
                        ",company_info_view=" + intViewCompanyInfo.ToString() + ",company_info_edit=" + intEditCompanyInfo.ToString() +
                        ",voucher_start_letters_view=" + intViewStartLetters.ToString() + ",voucher_start_letters_edit=" + intEditStartLetters.ToString() +
                        ",user_view=" + intViewUser.ToString() + ",user_add=" + intAddUser.ToString() + ",user_edit=" + intEditUser.ToString() + ",user_delete=" + intDeleteUser.ToString() +
                        ",sales_details_view=" + intViewSalesDetails.ToString() + ",sales_details_export=" + intExportSalesDetails.ToString() +
                        ",can_recalculate_cost=" + intRecalculateCost.ToString() +
                        ",delivery_methods_view=" + intViewDeliveryMethods.ToString() + ",delivery_methods_add=" + intAddDeliveryMethods.ToString() + ",delivery_methods_edit=" + intEditDeliveryMethods.ToString() + ",delivery_methods_delete=" + intDeleteDeliveryMethods.ToString() +
                        ",delivery_status_view=" + intViewDeliveryStatus.ToString() + ",delivery_status_add=" + intAddDeliveryStatus.ToString() + ",delivery_status_edit=" + intEditDeliveryStatus.ToString() + ",delivery_status_delete=" + intDeleteDeliveryStatus.ToString() +
                        ",so_follow_up_view=" + intViewSalesOrderFollowUp.ToString() + ",so_follow_up_export=" + intExportSalesOrderFollowUp.ToString() +
                        ",print_template_edit=" + intEditPrintTemplateSettings.ToString() +
                        " where role_id=" + mstrRoleID + " and owner_id=" + gVar.gstrOwnerID;
                }

               

                // Only a non-negative result from MysqlClass.ExecuteSQL is treated as success.
                // Otherwise no message is shown here and the form stays as it was.
                if (MysqlClass.ExecuteSQL(strSql) >= 0)
                {
                    // The global gVar.NeedRefresh_Roles is raised only after a successful write,
                    // never after failed validation or an exception.
                    gVar.NeedRefresh_Roles = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    // After an insert, only name and description are cleared so the next role can
                    // be typed at once. The checkboxes and the mode stay unchanged, so the next
                    // save is another INSERT starting from the same ticks. In edit mode all fields
                    // remain filled.
                    if (mintOPType==gConst.OP_TYPE_ADD)
                    {
                        this.txtRoleName.Text = null;
                        this.txtDescription.Text = null;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the form from one role row. Each flag column is read as text, parsed with
        /// int.Parse and compared with 1. A NULL column gives an empty string through
        /// DBNull.ToString, which makes int.Parse throw. The catch then shows the message, and
        /// every checkbox after that column keeps its earlier state. If no row matches, nothing on
        /// the form changes.
        /// </summary>
        private void LoadRole(string strRoleID)
        {
            MySqlDataReader MyReader = null;
            try
            {
                // Unlike IsValid and the save, this query binds the role id as the @role_id
                // parameter and filters on role_id alone, not on owner. CommandTimeout comes from
                // gConst.TIMEOUT_CMD.
                MySqlCommand cmd = new MySqlCommand("select * from role where role_id=@role_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@role_id", strRoleID);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                MyReader = cmd.ExecuteReader();
                // Only the first row is used, since role_id selects a single role.
                if (MyReader.Read())
                {
                    // Name and description are shown exactly as stored. IsValid trims the name
                    // only for its own checks.
                    this.txtRoleName.Text = MyReader["role_name"].ToString();
                    this.txtDescription.Text= MyReader["description"].ToString();

                    // Each flag follows the same pattern: the value 1 ticks the box, and any other
                    // integer unticks it. Example: a stored 0 or 2 both leave chkViewCost clear.
                    if (int.Parse(MyReader["view_cost"].ToString()) == 1) this.chkViewCost.IsChecked = true; else this.chkViewCost.IsChecked = false;
                    if (int.Parse(MyReader["view_profit"].ToString()) == 1) this.chkViewProfit.IsChecked = true; else this.chkViewProfit.IsChecked = false;
                    if (int.Parse(MyReader["can_recalculate_cost"].ToString()) == 1) this.chkRecalculateCost.IsChecked = true; else this.chkRecalculateCost.IsChecked = false;
                    if (int.Parse(MyReader["edit_other_voucher"].ToString()) == 1) this.chkEditVoucherCreatedByOthers.IsChecked = true; else this.chkEditVoucherCreatedByOthers.IsChecked = false;
                    
                    // The below-limit box is reset to unticked and hidden, overriding what
                    // Permission set. It is shown again only when the role may edit sales prices
                    // and the system enables limit prices. With edit_sales_prices 0, the stored
                    // allow_below_limit_price_sales value is never read.
                    this.chkAllowBelowLimitPriceSales.IsChecked = false;
                    this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Collapsed;
                   
                    if (int.Parse(MyReader["edit_sales_prices"].ToString()) == 1)
                    {
                        this.chkEditSalesPrices.IsChecked = true;
                        if (gVar.SysPara.EnabledSalesLimitPrice)
                        {
                            this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Visible;
                            
                            if (int.Parse(MyReader["allow_below_limit_price_sales"].ToString()) == 1)
                                this.chkAllowBelowLimitPriceSales.IsChecked = true;
                            else this.chkAllowBelowLimitPriceSales.IsChecked = false;
                        }
                    }
                    else this.chkEditSalesPrices.IsChecked = false;
                    
                    // Each module flag also sets its panel visibility directly, matching the
                    // chkSalesM handlers. The sub-flags below are loaded whatever the module flag
                    // says, so they reappear ticked if the user ticks the module again.
                    if (int.Parse(MyReader["enabled_sales_m"].ToString()) == 1)
                    {
                        this.chkSalesM.IsChecked = true;
                        this.spAllSaleM.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkSalesM.IsChecked = false;
                        this.spAllSaleM.Visibility = Visibility.Collapsed;
                    }

                    // EP flags are loaded here among the sales fields, though btnSave_Click reads
                    // them in the settings block.
                    if (int.Parse(MyReader["ep_view"].ToString()) == 1) this.chkViewEP.IsChecked = true; else this.chkViewEP.IsChecked = false;
                    if (int.Parse(MyReader["ep_edit"].ToString()) == 1) this.chkEditEP.IsChecked = true; else this.chkEditEP.IsChecked = false;
                    if (int.Parse(MyReader["ep_delete"].ToString()) == 1) this.chkDeleteEP.IsChecked = true; else this.chkDeleteEP.IsChecked = false;


                    if (int.Parse(MyReader["sq_view"].ToString()) == 1) this.chkViewSq.IsChecked = true; else this.chkViewSq.IsChecked = false;
                    if (int.Parse(MyReader["sq_add"].ToString()) == 1) this.chkAddSq.IsChecked = true; else this.chkAddSq.IsChecked = false;
                    if (int.Parse(MyReader["sq_edit"].ToString()) == 1) this.chkEditSq.IsChecked = true; else this.chkEditSq.IsChecked = false;
                    if (int.Parse(MyReader["sq_delete"].ToString()) == 1) this.chkDeleteSq.IsChecked = true; else this.chkDeleteSq.IsChecked = false;
                    if (int.Parse(MyReader["sq_print"].ToString()) == 1) this.chkPrintSq.IsChecked = true; else this.chkPrintSq.IsChecked = false;

                    
                    // The export box is hidden first and shown only when the summary view is 1.
                    // The export flag itself is loaded either way. A hidden box may therefore hold
                    // a tick, which the save discards because the summary view gates it.
                    this.chkExportSqList.Visibility = Visibility.Collapsed;
                    if (int.Parse(MyReader["sq_summary_view"].ToString()) == 1)
                    {
                        this.chkViewSqListSummary.IsChecked = true;
                        this.chkExportSqList.Visibility = Visibility.Visible;
                    }
                    else this.chkViewSqListSummary.IsChecked = false;
                    if (int.Parse(MyReader["sq_list_export"].ToString()) == 1) this.chkExportSqList.IsChecked = true; else this.chkExportSqList.IsChecked = false;


                    if (int.Parse(MyReader["so_view"].ToString()) == 1) this.chkViewSalesOrder.IsChecked = true; else this.chkViewSalesOrder.IsChecked = false;
                    if (int.Parse(MyReader["so_add"].ToString()) == 1) this.chkAddSalesOrder.IsChecked = true; else this.chkAddSalesOrder.IsChecked = false;
                    if (int.Parse(MyReader["so_edit"].ToString()) == 1) this.chkEditSalesOrder.IsChecked = true; else this.chkEditSalesOrder.IsChecked = false;
                    if (int.Parse(MyReader["so_delete"].ToString()) == 1) this.chkDeleteSalesOrder.IsChecked = true; else this.chkDeleteSalesOrder.IsChecked = false;
                    if (int.Parse(MyReader["so_print"].ToString()) == 1) this.chkPrintSalesOrder.IsChecked = true; else this.chkPrintSalesOrder.IsChecked = false;

                   
                    this.chkExportSoList.Visibility = Visibility.Collapsed;
                    if (int.Parse(MyReader["so_summary_view"].ToString()) == 1)
                    {
                        this.chkViewSoListSummary.IsChecked = true;
                        this.chkExportSoList.Visibility = Visibility.Visible;
                    }
                    else this.chkViewSoListSummary.IsChecked = false;
                    if (int.Parse(MyReader["so_list_export"].ToString()) == 1) this.chkExportSoList.IsChecked = true; else this.chkExportSoList.IsChecked = false;

                    // Follow-up boxes are cleared first, then loaded only if Permission made
                    // spSalesOrderFollowUp visible. Outside the trial and EditionType 5 they stay
                    // unticked, so saving writes 0 over any stored value.
                    this.chkViewSalesOrderFollowUp.IsChecked = false;
                    this.chkExportSalesOrderFollowUp.IsChecked = false;
                    if (this.spSalesOrderFollowUp.Visibility==Visibility.Visible)
                    {
                        if (int.Parse(MyReader["so_follow_up_view"].ToString()) == 1) this.chkViewSalesOrderFollowUp.IsChecked = true;
                        if (int.Parse(MyReader["so_follow_up_export"].ToString()) == 1) this.chkExportSalesOrderFollowUp.IsChecked = true;
                    }

                    if (int.Parse(MyReader["sb_view"].ToString()) == 1) this.chkViewSalesBill.IsChecked = true; else this.chkViewSalesBill.IsChecked = false;
                    if (int.Parse(MyReader["sb_add"].ToString()) == 1) this.chkAddSalesBill.IsChecked = true; else this.chkAddSalesBill.IsChecked = false;
                    if (int.Parse(MyReader["sb_edit"].ToString()) == 1) this.chkEditSalesBill.IsChecked = true; else this.chkEditSalesBill.IsChecked = false;
                    if (int.Parse(MyReader["sb_delete"].ToString()) == 1) this.chkDeleteSalesBill.IsChecked = true; else this.chkDeleteSalesBill.IsChecked = false;
                    if (int.Parse(MyReader["sb_print"].ToString()) == 1) this.chkPrintSalesBill.IsChecked = true; else this.chkPrintSalesBill.IsChecked = false;

                    
                    this.chkExportSbList.Visibility = Visibility.Collapsed;
                    if (int.Parse(MyReader["sb_summary_view"].ToString()) == 1)
                    {
                        this.chkViewSbListSummary.IsChecked = true;
                        this.chkExportSbList.Visibility = Visibility.Visible;
                    }
                    else this.chkViewSbListSummary.IsChecked = false;
                    if (int.Parse(MyReader["sb_list_export"].ToString()) == 1) this.chkExportSbList.IsChecked = true; else this.chkExportSbList.IsChecked = false;


                    // Same approach for sales details, using the visibility InitCtrls chose. When
                    // the panel is hidden both boxes are cleared rather than loaded.
                    if (this.spSalesDetails.Visibility == Visibility.Visible)
                    {
                        if (int.Parse(MyReader["sales_details_view"].ToString()) == 1) this.chkViewSalesDetails.IsChecked = true; else this.chkViewSalesDetails.IsChecked = false;
                        if (int.Parse(MyReader["sales_details_export"].ToString()) == 1) this.chkExportSalesDetails.IsChecked = true; else this.chkExportSalesDetails.IsChecked = false;
                    }
                    else
                    {
                        this.chkViewSalesDetails.IsChecked = false;
                        this.chkExportSalesDetails.IsChecked = false;
                    }



                    if (int.Parse(MyReader["sales_statistics_by_goods_view"].ToString()) == 1) this.chkViewSSByGoods.IsChecked = true; else this.chkViewSSByGoods.IsChecked = false;
                    if (int.Parse(MyReader["sales_statistics_by_goods_export"].ToString()) == 1) this.chkExportSSByGoods.IsChecked = true; else this.chkExportSSByGoods.IsChecked = false;
                    if (int.Parse(MyReader["sales_performance_view"].ToString()) == 1) this.chkViewSalesPerformance.IsChecked = true; else this.chkViewSalesPerformance.IsChecked = false;
                    if (int.Parse(MyReader["sales_performance_export"].ToString()) == 1) this.chkExportSalesPerformance.IsChecked = true; else this.chkExportSalesPerformance.IsChecked = false;

                    if (int.Parse(MyReader["picking_view"].ToString()) == 1) this.chkViewPicking.IsChecked = true; else this.chkViewPicking.IsChecked = false;
                    if (int.Parse(MyReader["picking_print"].ToString()) == 1) this.chkPrintPicking.IsChecked = true; else this.chkPrintPicking.IsChecked = false;
                    if (int.Parse(MyReader["receive_money_in_batch"].ToString()) == 1) this.chkReceiveMoneyInBatch.IsChecked = true; else this.chkReceiveMoneyInBatch.IsChecked = false;

                    // The purchase module flag sets both chkPurchaseM and the visibility of
                    // spAllPurchase.
                    if (int.Parse(MyReader["enabled_purchase_m"].ToString()) == 1)
                    {
                        this.chkPurchaseM.IsChecked = true;
                        this.spAllPurchase.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkPurchaseM.IsChecked = false;
                        this.spAllPurchase.Visibility = Visibility.Collapsed;
                    }

                    if (int.Parse(MyReader["po_view"].ToString()) == 1) this.chkViewPO.IsChecked = true; else this.chkViewPO.IsChecked = false;                    
                    if (int.Parse(MyReader["po_add"].ToString()) == 1) this.chkAddPO.IsChecked = true; else this.chkAddPO.IsChecked = false;
                    if (int.Parse(MyReader["po_edit"].ToString()) == 1) this.chkEditPO.IsChecked = true; else this.chkEditPO.IsChecked = false;
                    if (int.Parse(MyReader["po_delete"].ToString()) == 1) this.chkDeletePO.IsChecked = true; else this.chkDeletePO.IsChecked = false;
                    if (int.Parse(MyReader["po_print"].ToString()) == 1) this.chkPrintPO.IsChecked = true; else this.chkPrintPO.IsChecked = false;

                    // The add-from-order box is cleared first and restored only when
                    // purchase_adviser_view is 1. Example: stored view 0 and edit 1 loads both
                    // unticked, and the next save writes 0 to both.
                    this.chkAddPOFromSO.IsChecked = false;
                    if (int.Parse(MyReader["purchase_adviser_view"].ToString()) == 1)
                    {
                        this.chkViewCreatePOFromSO.IsChecked = true;
                        if (int.Parse(MyReader["purchase_adviser_edit"].ToString()) == 1) this.chkAddPOFromSO.IsChecked = true;                        
                    }
                    else this.chkViewCreatePOFromSO.IsChecked = false;

                    if (int.Parse(MyReader["pi_view"].ToString()) == 1) this.chkViewPI.IsChecked = true; else this.chkViewPI.IsChecked = false;
                    if (int.Parse(MyReader["pi_add"].ToString()) == 1) this.chkAddPI.IsChecked = true; else this.chkAddPI.IsChecked = false;
                    if (int.Parse(MyReader["pi_edit"].ToString()) == 1) this.chkEditPI.IsChecked = true; else this.chkEditPI.IsChecked = false;
                    if (int.Parse(MyReader["pi_delete"].ToString()) == 1) this.chkDeletePI.IsChecked = true; else this.chkDeletePI.IsChecked = false;
                    if (int.Parse(MyReader["pi_print"].ToString()) == 1) this.chkPrintPI.IsChecked = true; else this.chkPrintPI.IsChecked = false;

                    if (int.Parse(MyReader["purchase_details_view"].ToString()) == 1) this.chkViewPurchaseDetails.IsChecked = true; else this.chkViewPurchaseDetails.IsChecked = false;
                    if (int.Parse(MyReader["purchase_details_export"].ToString()) == 1) this.chkExportPurchaseDetails.IsChecked = true; else this.chkExportPurchaseDetails.IsChecked = false;
                    
                    // The inventory module flag sets both chkInventory and the visibility of
                    // spAllInventory.
                    if (int.Parse(MyReader["enabled_inventory_m"].ToString()) == 1)
                    {
                        this.chkInventory.IsChecked = true;
                        this.spAllInventory.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkInventory.IsChecked = false;
                        this.spAllInventory.Visibility = Visibility.Collapsed;
                    }

                    if (int.Parse(MyReader["stock_transfer_view"].ToString()) == 1) this.chkViewInventoryTrans.IsChecked = true; else this.chkViewInventoryTrans.IsChecked = false;
                    if (int.Parse(MyReader["stock_transfer_add"].ToString()) == 1) this.chkAddInventoryTrans.IsChecked = true; else this.chkAddInventoryTrans.IsChecked = false;
                    if (int.Parse(MyReader["stock_transfer_edit"].ToString()) == 1) this.chkEditInventoryTrans.IsChecked = true; else this.chkEditInventoryTrans.IsChecked = false;
                    if (int.Parse(MyReader["stock_transfer_delete"].ToString()) == 1) this.chkDeleteInventoryTrans.IsChecked = true; else this.chkDeleteInventoryTrans.IsChecked = false;
                    if (int.Parse(MyReader["stock_transfer_print"].ToString()) == 1) this.chkPrintInventoryTrans.IsChecked = true; else this.chkPrintInventoryTrans.IsChecked = false;

                    if (int.Parse(MyReader["stock_count_view"].ToString()) == 1) this.chkViewStockCount.IsChecked = true; else this.chkViewStockCount.IsChecked = false;
                    if (int.Parse(MyReader["stock_count_add"].ToString()) == 1) this.chkAddStockCount.IsChecked = true; else this.chkAddStockCount.IsChecked = false;
                    if (int.Parse(MyReader["stock_count_edit"].ToString()) == 1) this.chkEditStockCount.IsChecked = true; else this.chkEditStockCount.IsChecked = false;
                    if (int.Parse(MyReader["stock_count_delete"].ToString()) == 1) this.chkDeleteStockCount.IsChecked = true; else this.chkDeleteStockCount.IsChecked = false;
                    // stock_count_import loads into chkImprotStockCount, the same box
                    // btnSave_Click reads for that column.
                    if (int.Parse(MyReader["stock_count_import"].ToString()) == 1) this.chkImprotStockCount.IsChecked = true; else this.chkImprotStockCount.IsChecked = false;
                    if (int.Parse(MyReader["stock_count_export"].ToString()) == 1) this.chkExportStockCount.IsChecked = true; else this.chkExportStockCount.IsChecked = false;

                    if (int.Parse(MyReader["internal_stockin_view"].ToString()) == 1) this.chkViewInternalStockIn.IsChecked = true; else this.chkViewInternalStockIn.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockin_add"].ToString()) == 1) this.chkAddInternalStockIn.IsChecked = true; else this.chkAddInternalStockIn.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockin_edit"].ToString()) == 1) this.chkEditInternalStockIn.IsChecked = true; else this.chkEditInternalStockIn.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockin_delete"].ToString()) == 1) this.chkDeleteInternalStockIn.IsChecked = true; else this.chkDeleteInternalStockIn.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockin_print"].ToString()) == 1) this.chkPrintInternalStockIn.IsChecked = true; else this.chkPrintInternalStockIn.IsChecked = false;

                    if (int.Parse(MyReader["internal_stockout_view"].ToString()) == 1) this.chkViewInternalStockOut.IsChecked = true; else this.chkViewInternalStockOut.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockout_add"].ToString()) == 1) this.chkAddInternalStockOut.IsChecked = true; else this.chkAddInternalStockOut.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockout_edit"].ToString()) == 1) this.chkEditInternalStockOut.IsChecked = true; else this.chkEditInternalStockOut.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockout_delete"].ToString()) == 1) this.chkDeleteInternalStockOut.IsChecked = true; else this.chkDeleteInternalStockOut.IsChecked = false;
                    if (int.Parse(MyReader["internal_stockout_print"].ToString()) == 1) this.chkPrintInternalStockOut.IsChecked = true; else this.chkPrintInternalStockOut.IsChecked = false;

                    if (int.Parse(MyReader["stock_statistics_view"].ToString()) == 1) this.chkViewInventoryReport.IsChecked = true; else this.chkViewInventoryReport.IsChecked = false;
                    if (int.Parse(MyReader["stock_statistics_export"].ToString()) == 1) this.chkExportInventoryReport.IsChecked = true; else this.chkExportInventoryReport.IsChecked = false;
                    if (int.Parse(MyReader["stock_in_out_summary_report_view"].ToString()) == 1) this.chkViewStockInOutSummaryReport.IsChecked = true; else this.chkViewStockInOutSummaryReport.IsChecked = false;
                    if (int.Parse(MyReader["stock_in_out_summary_report_export"].ToString()) == 1) this.chkExportStockInOutSummaryReport.IsChecked = true; else this.chkExportStockInOutSummaryReport.IsChecked = false;
                    

                    if (int.Parse(MyReader["batch_no_list_view"].ToString()) == 1) this.chkViewBatchNoList.IsChecked = true; else this.chkViewBatchNoList.IsChecked = false;
                    if (int.Parse(MyReader["batch_no_list_export"].ToString()) == 1) this.chkExportBatchNoList.IsChecked = true; else this.chkExportBatchNoList.IsChecked = false;

                    // The fund module flag drives chkFundM and the spAllFound panel.
                    if (int.Parse(MyReader["enabled_fund_m"].ToString()) == 1)
                    {
                        this.chkFundM.IsChecked = true;
                        this.spAllFound.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkFundM.IsChecked = false;
                        this.spAllFound.Visibility = Visibility.Collapsed;
                    }

                    if (int.Parse(MyReader["receipt_view"].ToString()) == 1) this.chkViewReceipt.IsChecked = true; else this.chkViewReceipt.IsChecked = false;
                    if (int.Parse(MyReader["receipt_add"].ToString()) == 1) this.chkAddReceipt.IsChecked = true; else this.chkAddReceipt.IsChecked = false;
                    if (int.Parse(MyReader["receipt_edit"].ToString()) == 1) this.chkEditReceipt.IsChecked = true; else this.chkEditReceipt.IsChecked = false;
                    if (int.Parse(MyReader["receipt_delete"].ToString()) == 1) this.chkDeleteReceipt.IsChecked = true; else this.chkDeleteReceipt.IsChecked = false;
                    if (int.Parse(MyReader["receipt_print"].ToString()) == 1) this.chkPrintReceipt.IsChecked = true; else this.chkPrintReceipt.IsChecked = false;

                    if (int.Parse(MyReader["payment_view"].ToString()) == 1) this.chkViewPaymentBill.IsChecked = true; else this.chkViewPaymentBill.IsChecked = false;
                    if (int.Parse(MyReader["payment_add"].ToString()) == 1) this.chkAddPaymentBill.IsChecked = true; else this.chkAddPaymentBill.IsChecked = false;
                    if (int.Parse(MyReader["payment_edit"].ToString()) == 1) this.chkEditPaymentBill.IsChecked = true; else this.chkEditPaymentBill.IsChecked = false;
                    if (int.Parse(MyReader["payment_delete"].ToString()) == 1) this.chkDeletePaymentBill.IsChecked = true; else this.chkDeletePaymentBill.IsChecked = false;
                    if (int.Parse(MyReader["payment_print"].ToString()) == 1) this.chkPrintPaymentBill.IsChecked = true; else this.chkPrintPaymentBill.IsChecked = false;

                    if (int.Parse(MyReader["customer_statement_view"].ToString()) == 1) this.chkViewCustomerStatement.IsChecked = true; else this.chkViewCustomerStatement.IsChecked = false;
                    if (int.Parse(MyReader["customer_statement_export"].ToString()) == 1) this.chkExportCustomerStatement.IsChecked = true; else this.chkExportCustomerStatement.IsChecked = false;
                    if (int.Parse(MyReader["customer_due_view"].ToString()) == 1) this.chkViewCustomerDue.IsChecked = true; else this.chkViewCustomerDue.IsChecked = false;
                    if (int.Parse(MyReader["customer_due_export"].ToString()) == 1) this.chkExportCustomerDue.IsChecked = true; else this.chkExportCustomerDue.IsChecked = false;

                    // Supplier statement boxes depend on view_cost, read again here, and mirror
                    // the chkViewCost handlers. With view_cost 1 they turn red and enabled and
                    // take their stored values. Otherwise they turn gray, disabled and unticked.
                    // Example: view_cost 0 with supplier_statement_view 1 loads the box cleared,
                    // so a save writes 0.
                    if (int.Parse(MyReader["view_cost"].ToString()) == 1)
                    {
                        this.chkViewSupplierStatement.IsEnabled = true;
                        this.chkExportSupplierStatement.IsEnabled = true;

                        this.chkViewSupplierStatement.Foreground = System.Windows.Media.Brushes.Red;
                        this.chkExportSupplierStatement.Foreground = System.Windows.Media.Brushes.Red;

                        if (int.Parse(MyReader["supplier_statement_view"].ToString()) == 1) this.chkViewSupplierStatement.IsChecked = true; else this.chkViewSupplierStatement.IsChecked = false;
                        if (int.Parse(MyReader["supplier_statement_export"].ToString()) == 1) this.chkExportSupplierStatement.IsChecked = true; else this.chkExportSupplierStatement.IsChecked = false;
                    }
                    else
                    {
                        this.chkViewSupplierStatement.Foreground = System.Windows.Media.Brushes.Gray;
                        this.chkExportSupplierStatement.Foreground = System.Windows.Media.Brushes.Gray;

                        this.chkViewSupplierStatement.IsEnabled = false;
                        this.chkExportSupplierStatement.IsEnabled = false;

                        this.chkViewSupplierStatement.IsChecked = false;
                        this.chkExportSupplierStatement.IsChecked = false;
                    }
                    // Supplier due flags have no view_cost condition and always load their stored
                    // values.
                    if (int.Parse(MyReader["supplier_due_view"].ToString()) == 1) this.chkViewSupplierDue.IsChecked = true; else this.chkViewSupplierDue.IsChecked = false;
                    if (int.Parse(MyReader["supplier_due_export"].ToString()) == 1) this.chkExportSupplierDue.IsChecked = true; else this.chkExportSupplierDue.IsChecked = false;

                    
                    if (int.Parse(MyReader["sa_view"].ToString()) == 1) this.chkViewSA.IsChecked = true; else this.chkViewSA.IsChecked = false;
                    if (int.Parse(MyReader["sa_add"].ToString()) == 1) this.chkAddSA.IsChecked = true; else this.chkAddSA.IsChecked = false;
                    if (int.Parse(MyReader["sa_edit"].ToString()) == 1) this.chkEditSA.IsChecked = true; else this.chkEditSA.IsChecked = false;
                    if (int.Parse(MyReader["sa_delete"].ToString()) == 1) this.chkDeleteSA.IsChecked = true; else this.chkDeleteSA.IsChecked = false;

                    if (int.Parse(MyReader["payment_terms_view"].ToString()) == 1) this.chkViewPaymentTerms.IsChecked = true; else this.chkViewPaymentTerms.IsChecked = false;
                    if (int.Parse(MyReader["payment_terms_add"].ToString()) == 1) this.chkAddPaymentTerms.IsChecked = true; else this.chkAddPaymentTerms.IsChecked = false;
                    if (int.Parse(MyReader["payment_terms_edit"].ToString()) == 1) this.chkEditPaymentTerms.IsChecked = true; else this.chkEditPaymentTerms.IsChecked = false;
                    if (int.Parse(MyReader["payment_terms_delete"].ToString()) == 1) this.chkDeletePaymentTerms.IsChecked = true; else this.chkDeletePaymentTerms.IsChecked = false;

                    if (int.Parse(MyReader["income_view"].ToString()) == 1) this.chkViewIncome.IsChecked = true; else this.chkViewIncome.IsChecked = false;
                    if (int.Parse(MyReader["income_add"].ToString()) == 1) this.chkAddIncome.IsChecked = true; else this.chkAddIncome.IsChecked = false;
                    if (int.Parse(MyReader["income_edit"].ToString()) == 1) this.chkEditIncome.IsChecked = true; else this.chkEditIncome.IsChecked = false;
                    if (int.Parse(MyReader["income_delete"].ToString()) == 1) this.chkDeleteIncome.IsChecked = true; else this.chkDeleteIncome.IsChecked = false;

                    if (int.Parse(MyReader["expense_view"].ToString()) == 1) this.chkViewExpense.IsChecked = true; else this.chkViewExpense.IsChecked = false;
                    if (int.Parse(MyReader["expense_add"].ToString()) == 1) this.chkAddExpense.IsChecked = true; else this.chkAddExpense.IsChecked = false;
                    if (int.Parse(MyReader["expense_edit"].ToString()) == 1) this.chkEditExpense.IsChecked = true; else this.chkEditExpense.IsChecked = false;
                    if (int.Parse(MyReader["expense_delete"].ToString()) == 1) this.chkDeleteExpense.IsChecked = true; else this.chkDeleteExpense.IsChecked = false;
                    
                    // Running account flags are loaded like the rest; the two-line layout changes
                    // nothing.
                    if (int.Parse(MyReader["running_account_view"].ToString()) == 1)
                        this.chkViewRunningAccount.IsChecked = true;
                    else this.chkViewRunningAccount.IsChecked = false;

                    if (int.Parse(MyReader["running_account_export"].ToString()) == 1)
                        this.chkExportRunningAccount.IsChecked = true;
                    else this.chkExportRunningAccount.IsChecked = false;

                    if (int.Parse(MyReader["warehouse_view"].ToString()) == 1) this.chkViewWarehouse.IsChecked = true; else this.chkViewWarehouse.IsChecked = false;
                    if (int.Parse(MyReader["warehouse_add"].ToString()) == 1) this.chkAddWarehouse.IsChecked = true; else this.chkAddWarehouse.IsChecked = false;
                    if (int.Parse(MyReader["warehouse_edit"].ToString()) == 1) this.chkEditWarehouse.IsChecked = true; else this.chkEditWarehouse.IsChecked = false;
                    if (int.Parse(MyReader["warehouse_delete"].ToString()) == 1) this.chkDeleteWarehouse.IsChecked = true; else this.chkDeleteWarehouse.IsChecked = false;

                    // View and edit currency always load. Add and delete are cleared and loaded
                    // only under the same trial or EditionType 5 test that Permission uses to show
                    // them.
                    if (int.Parse(MyReader["currency_view"].ToString()) == 1) this.chkViewCurrency.IsChecked = true; else this.chkViewCurrency.IsChecked = false;
                    if (int.Parse(MyReader["currency_edit"].ToString()) == 1) this.chkEditCurrency.IsChecked = true; else this.chkEditCurrency.IsChecked = false;
                    this.chkAddCurrency.IsChecked = false;
                    this.chkDeleteCurrency.IsChecked = false;
                    if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                    {
                        if (int.Parse(MyReader["currency_add"].ToString()) == 1) this.chkAddCurrency.IsChecked = true; 
                        if (int.Parse(MyReader["currency_delete"].ToString()) == 1) this.chkDeleteCurrency.IsChecked = true; 
                    }

                    // Goods flags are loaded one by one with no dependency between them. The
                    // barcode flags below load even when their boxes are collapsed.
                    if (int.Parse(MyReader["goods_view"].ToString()) == 1)
                    {
                        this.chkViewGoods.IsChecked = true; 
                    }
                    else this.chkViewGoods.IsChecked = false;

                    if (int.Parse(MyReader["goods_add"].ToString()) == 1)
                    {
                        this.chkAddGoods.IsChecked = true;                       
                    }
                    else this.chkAddGoods.IsChecked = false;

                    if (int.Parse(MyReader["goods_edit"].ToString()) == 1)
                    {
                        this.chkEditGoods.IsChecked = true;
                    }
                    else this.chkEditGoods.IsChecked = false;

                    if (int.Parse(MyReader["goods_delete"].ToString()) == 1)
                    {
                        this.chkDeleteGoods.IsChecked = true;
                    }
                    else this.chkDeleteGoods.IsChecked = false;

                    if (int.Parse(MyReader["goods_import"].ToString()) == 1)
                    {
                        this.chkImportGoods.IsChecked = true;                       
                    }
                    else this.chkImportGoods.IsChecked = false;

                    if (int.Parse(MyReader["goods_modify_in_batch_when_import"].ToString()) == 1) this.chkEditGoodsInBatch.IsChecked = true; else this.chkEditGoodsInBatch.IsChecked = false;
                    if (int.Parse(MyReader["goods_export"].ToString()) == 1) this.chkExportGoods.IsChecked = true; else this.chkExportGoods.IsChecked = false;

                    if (int.Parse(MyReader["barcode_auto_gen"].ToString()) == 1) this.chkAutoGenBarcode_Add.IsChecked = true; else this.chkAutoGenBarcode_Add.IsChecked = false;
                    if (int.Parse(MyReader["barcode_print"].ToString()) == 1) this.chkPrintBarcode.IsChecked = true; else this.chkPrintBarcode.IsChecked = false;

                    if (int.Parse(MyReader["goods_category_view"].ToString()) == 1) this.chkViewGoodsCategory.IsChecked = true; else this.chkViewGoodsCategory.IsChecked = false;
                    if (int.Parse(MyReader["goods_category_add"].ToString()) == 1) this.chkAddGoodsCategory.IsChecked = true; else this.chkAddGoodsCategory.IsChecked = false;
                    if (int.Parse(MyReader["goods_category_edit"].ToString()) == 1) this.chkEditGoodsCategory.IsChecked = true; else this.chkEditGoodsCategory.IsChecked = false;
                    if (int.Parse(MyReader["goods_category_delete"].ToString()) == 1) this.chkDeleteGoodsCategory.IsChecked = true; else this.chkDeleteGoodsCategory.IsChecked = false;

                    // Unit, spec, customer, delivery, supplier, category and employee flags follow
                    // the same pattern whether written on one line or with braces.
                    if (int.Parse(MyReader["unit_view"].ToString()) == 1) this.chkViewUnit.IsChecked = true; else this.chkViewUnit.IsChecked = false;
                    if (int.Parse(MyReader["unit_add"].ToString()) == 1)
                    {
                        this.chkAddUnit.IsChecked = true;
                    }
                    else this.chkAddUnit.IsChecked = false;

                    if (int.Parse(MyReader["unit_edit"].ToString()) == 1)
                    {
                        this.chkEditUnit.IsChecked = true;
                    }
                    else this.chkEditUnit.IsChecked = false;

                    if (int.Parse(MyReader["unit_delete"].ToString()) == 1) this.chkDeleteUnit.IsChecked = true; else this.chkDeleteUnit.IsChecked = false;

                    if (int.Parse(MyReader["spec_view"].ToString()) == 1) this.chkViewSpec.IsChecked = true; else this.chkViewSpec.IsChecked = false;
                    if (int.Parse(MyReader["spec_add"].ToString()) == 1)
                    {
                        chkAddSpec.IsChecked = true;
                    }
                    else this.chkAddSpec.IsChecked = false;

                    if (int.Parse(MyReader["spec_edit"].ToString()) == 1) this.chkEditSpec.IsChecked = true; else this.chkEditSpec.IsChecked = false;
                    if (int.Parse(MyReader["spec_delete"].ToString()) == 1) this.chkDeleteSpec.IsChecked = true; else this.chkDeleteSpec.IsChecked = false;

                    if (int.Parse(MyReader["customer_view"].ToString()) == 1)
                    {
                        this.chkViewCustomer.IsChecked = true;                        
                    }
                    else this.chkViewCustomer.IsChecked = false;

                    if (int.Parse(MyReader["customer_add"].ToString()) == 1)
                    {
                        this.chkAddCustomer.IsChecked = true;                        
                    }
                    else this.chkAddCustomer.IsChecked = false;

                    if (int.Parse(MyReader["customer_edit"].ToString()) == 1) this.chkEditCustomer.IsChecked = true; else this.chkEditCustomer.IsChecked = false;
                    if (int.Parse(MyReader["customer_delete"].ToString()) == 1) this.chkDeleteCustomer.IsChecked = true; else this.chkDeleteCustomer.IsChecked = false;
                    if (int.Parse(MyReader["customer_import"].ToString()) == 1) this.chkImportCustomer.IsChecked = true; else this.chkImportCustomer.IsChecked = false;
                    if (int.Parse(MyReader["customer_export"].ToString()) == 1) this.chkExportCustomer.IsChecked = true; else this.chkExportCustomer.IsChecked = false;

                    // Delivery flags are loaded even when Permission collapsed their panels
                    // because the matching system parameter is off.
                    if (int.Parse(MyReader["delivery_methods_view"].ToString()) == 1) this.chkViewDeliveryMethods.IsChecked = true; else this.chkViewDeliveryMethods.IsChecked = false;
                    if (int.Parse(MyReader["delivery_methods_add"].ToString()) == 1) this.chkAddDeliveryMethods.IsChecked = true; else this.chkAddDeliveryMethods.IsChecked = false;
                    if (int.Parse(MyReader["delivery_methods_edit"].ToString()) == 1) this.chkEditDeliveryMethods.IsChecked = true; else this.chkEditDeliveryMethods.IsChecked = false;
                    if (int.Parse(MyReader["delivery_methods_delete"].ToString()) == 1) this.chkDeleteDeliveryMethods.IsChecked = true; else this.chkDeleteDeliveryMethods.IsChecked = false;

                    if (int.Parse(MyReader["delivery_status_view"].ToString()) == 1) this.chkViewDeliveryStatus.IsChecked = true; else this.chkViewDeliveryStatus.IsChecked = false;
                    if (int.Parse(MyReader["delivery_status_add"].ToString()) == 1) this.chkAddDeliveryStatus.IsChecked = true; else this.chkAddDeliveryStatus.IsChecked = false;
                    if (int.Parse(MyReader["delivery_status_edit"].ToString()) == 1) this.chkEditDeliveryStatus.IsChecked = true; else this.chkEditDeliveryStatus.IsChecked = false;
                    if (int.Parse(MyReader["delivery_status_delete"].ToString()) == 1) this.chkDeleteDeliveryStatus.IsChecked = true; else this.chkDeleteDeliveryStatus.IsChecked = false;


                    if (int.Parse(MyReader["supplier_view"].ToString()) == 1)
                    {
                        this.chkViewSupplier.IsChecked = true;
                    }
                    else this.chkViewSupplier.IsChecked = false;
                  
                    if (int.Parse(MyReader["supplier_add"].ToString()) == 1)
                    {
                        this.chkAddSupplier.IsChecked = true;                      
                    }
                    else this.chkAddSupplier.IsChecked = false;
                    
                    if (int.Parse(MyReader["supplier_edit"].ToString()) == 1)
                    {
                        this.chkEditSupplier.IsChecked = true;                        
                    }
                    else this.chkEditSupplier.IsChecked = false;

                    if (int.Parse(MyReader["supplier_delete"].ToString()) == 1)
                    {
                        this.chkDeleteSupplier.IsChecked = true;                        
                    }
                    else this.chkDeleteSupplier.IsChecked = false;
                    
                    if (int.Parse(MyReader["supplier_import"].ToString()) == 1)
                    {
                        this.chkImportSupplier.IsChecked = true;                       
                    }
                    else this.chkImportSupplier.IsChecked = false;

                    if (int.Parse(MyReader["supplier_export"].ToString()) == 1)
                    {
                        this.chkExportSupplier.IsChecked = true;                        
                    }
                    else this.chkExportSupplier.IsChecked = false;


                    if (int.Parse(MyReader["income_category_view"].ToString()) == 1) this.chkViewIncomeCategory.IsChecked = true; else this.chkViewIncomeCategory.IsChecked = false;
                    if (int.Parse(MyReader["income_category_add"].ToString()) == 1)
                    {
                        this.chkAddIncomeCategory.IsChecked = true;
                    }
                    else this.chkAddIncomeCategory.IsChecked = false;

                    if (int.Parse(MyReader["income_category_edit"].ToString()) == 1)
                    {
                        this.chkEditIncomeCategory.IsChecked = true;
                    }
                    else this.chkEditIncomeCategory.IsChecked = false;

                    if (int.Parse(MyReader["income_category_delete"].ToString()) == 1)
                    {
                        this.chkDeleteIncomeCategory.IsChecked = true;
                    }
                    else this.chkDeleteIncomeCategory.IsChecked = false;

                    if (int.Parse(MyReader["expense_category_view"].ToString()) == 1) this.chkViewExpenseCategory.IsChecked = true; else this.chkViewExpenseCategory.IsChecked = false;
                    if (int.Parse(MyReader["expense_category_add"].ToString()) == 1)
                    {
                        this.chkAddExpenseCategory.IsChecked = true;
                    }
                    else this.chkAddExpenseCategory.IsChecked = false;

                    if (int.Parse(MyReader["expense_category_edit"].ToString()) == 1)
                    {
                        this.chkEditExpenseCategory.IsChecked = true;
                    }
                    else this.chkEditExpenseCategory.IsChecked = false;

                    if (int.Parse(MyReader["expense_category_delete"].ToString()) == 1)
                    {
                        this.chkDeleteExpenseCategory.IsChecked = true;
                    }
                    else this.chkDeleteExpenseCategory.IsChecked = false;

                    if (int.Parse(MyReader["employee_view"].ToString()) == 1)
                    {
                        this.chkViewEmployee.IsChecked = true;
                    }
                    else this.chkViewEmployee.IsChecked = false;
                    
                    if (int.Parse(MyReader["employee_add"].ToString()) == 1)
                    {
                        this.chkAddEmployee.IsChecked = true;                        
                    }
                    else this.chkAddEmployee.IsChecked = false;
                    
                    if (int.Parse(MyReader["employee_edit"].ToString()) == 1)
                    {
                        this.chkEditEmployee.IsChecked = true;                        
                    }
                    else this.chkEditEmployee.IsChecked = false;

                    if (int.Parse(MyReader["employee_delete"].ToString()) == 1)
                    {
                        this.chkDeleteEmployee.IsChecked = true;                       
                    }
                    else this.chkDeleteEmployee.IsChecked = false;




                    // The settings module flag drives chkSettings and the spAllSettings panel,
                    // mirroring chkSettings_Checked and chkSettings_Unchecked.
                    if (int.Parse(MyReader["enabled_settings_m"].ToString()) == 1)
                    {
                        this.chkSettings.IsChecked = true;
                        spAllSettings.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkSettings.IsChecked = false;
                        spAllSettings.Visibility = Visibility.Collapsed;
                    }

                    if (int.Parse(MyReader["company_info_view"].ToString()) == 1) this.chkViewCompanyInfo.IsChecked = true; else this.chkViewCompanyInfo.IsChecked = false;
                    if (int.Parse(MyReader["company_info_edit"].ToString()) == 1) this.chkEditCompanyInfo.IsChecked = true; else this.chkEditCompanyInfo.IsChecked = false;
              

                    if (int.Parse(MyReader["sys_para_view"].ToString()) == 1) this.chkViewSysPara.IsChecked = true; else this.chkViewSysPara.IsChecked = false;
                    if (int.Parse(MyReader["sys_para_edit"].ToString()) == 1) this.chkEditSysPara.IsChecked = true; else this.chkEditSysPara.IsChecked = false;
                    if (int.Parse(MyReader["voucher_start_letters_view"].ToString()) == 1) this.chkViewStartLetters.IsChecked = true; else this.chkViewStartLetters.IsChecked = false;
                    if (int.Parse(MyReader["voucher_start_letters_edit"].ToString()) == 1) this.chkEditStartLetters.IsChecked = true; else this.chkEditStartLetters.IsChecked = false;


                    if (int.Parse(MyReader["user_view"].ToString()) == 1) this.chkViewUser.IsChecked = true; else this.chkViewUser.IsChecked = false;
                    if (int.Parse(MyReader["user_add"].ToString()) == 1) this.chkAddUser.IsChecked = true; else this.chkAddUser.IsChecked = false;
                    if (int.Parse(MyReader["user_edit"].ToString()) == 1) this.chkEditUser.IsChecked = true; else this.chkEditUser.IsChecked = false;
                    if (int.Parse(MyReader["user_delete"].ToString()) == 1) this.chkDeleteUser.IsChecked = true; else this.chkDeleteUser.IsChecked = false;

                    // print_template_edit is the last column read, so a failed parse anywhere
                    // earlier leaves this box unchanged.
                    if (int.Parse(MyReader["print_template_edit"].ToString()) == 1) this.chkEditPrintTemplateSettings.IsChecked = true; else this.chkEditPrintTemplateSettings.IsChecked = false;


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The finally block closes the reader whether loading succeeded, failed or found
                // no row. An open MySqlDataReader keeps its connection busy, so later commands on
                // MysqlClass.Connection would fail while it stayed open.
                if (MyReader != null)
                {
                    if (!MyReader.IsClosed)
                    {
                        MyReader.Close();
                    }
                    MyReader = null;
                }
            }
        }
        /// <summary>
        /// Public entry point the host calls after creating the control. The order matters. Mode
        /// and id are stored first so Permission can detect view mode. Permission runs before
        /// LoadRole so the visibility checks in LoadRole see their final values. In add mode
        /// nothing is loaded, so the checkboxes keep whatever they already show.
        /// </summary>
        public void ReceiveData(int intOPType, string strRoleID = null)
        {
            try
            {
                

                mintOPType = intOPType;
                mstrRoleID= strRoleID;

               
                Permission();
                                

                // Edit and view both load the stored row. Only view mode was made read-only by
                // Permission.
                if (intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_VIEW)
                {
                    LoadRole(strRoleID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// The module handlers only show or hide their panel. Ticks inside a hidden panel survive,
        /// but btnSave_Click ignores them while the module box is off.
        /// </summary>
        private void chkSalesM_Checked(object sender, RoutedEventArgs e)
        {
            this.spAllSaleM.Visibility = Visibility.Visible;
        }
     

        private void chkSalesM_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spAllSaleM.Visibility = Visibility.Collapsed;
        }

        

        /// <summary>
        /// Purchase panel counterpart. Unticking collapses spAllPurchase without clearing any
        /// purchase checkbox.
        /// </summary>
        private void chkPurchaseM_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spAllPurchase.Visibility = Visibility.Collapsed;
        }

        private void chkPurchaseM_Checked(object sender, RoutedEventArgs e)
        {
            this.spAllPurchase.Visibility = Visibility.Visible;
        }

        

        /// <summary>
        /// Inventory panel counterpart, driving spAllInventory.
        /// </summary>
        private void chkInventory_Checked(object sender, RoutedEventArgs e)
        {
            this.spAllInventory.Visibility = Visibility.Visible;
        }

        private void chkInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spAllInventory.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Fund panel counterpart. The panel is spAllFound, the same name LoadRole uses.
        /// </summary>
        private void chkFundM_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spAllFound.Visibility = Visibility.Collapsed;
        }

        private void chkFundM_Checked(object sender, RoutedEventArgs e)
        {
            this.spAllFound.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Settings panel counterpart, driving spAllSettings.
        /// </summary>
        private void chkSettings_Unchecked(object sender, RoutedEventArgs e)
        {
            this.spAllSettings.Visibility = Visibility.Collapsed;
        }

        private void chkSettings_Checked(object sender, RoutedEventArgs e)
        {
            this.spAllSettings.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Allowing view cost re-enables both supplier statement boxes and colours them red. It
        /// does not tick them, so ticks cleared earlier stay cleared.
        /// </summary>
        private void chkViewCost_Checked(object sender, RoutedEventArgs e)
        {
            this.chkViewSupplierStatement.IsEnabled = true;
            this.chkExportSupplierStatement.IsEnabled = true;


            this.chkViewSupplierStatement.Foreground = System.Windows.Media.Brushes.Red;
            this.chkExportSupplierStatement.Foreground = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Turning view cost off grays, disables and unticks both supplier statement boxes. This is
        /// the same state LoadRole sets when view_cost is not 1.
        /// </summary>
        private void chkViewCost_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkViewSupplierStatement.Foreground = System.Windows.Media.Brushes.Gray;
            this.chkExportSupplierStatement.Foreground = System.Windows.Media.Brushes.Gray;

            this.chkViewSupplierStatement.IsEnabled = false;
            this.chkExportSupplierStatement.IsEnabled = false;

            this.chkViewSupplierStatement.IsChecked = false;
            this.chkExportSupplierStatement.IsChecked = false;
        }

        /// <summary>
        /// Granting creation of purchase orders from sales orders also ticks its view box, the
        /// pairing LoadRole expects. Unticking the view box does not clear the add box.
        /// </summary>
        private void chkAddPOFromSO_Checked(object sender, RoutedEventArgs e)
        {
            if (this.chkViewCreatePOFromSO.IsChecked == false)
            {
                this.chkViewCreatePOFromSO.IsChecked = true;
            }
        }

        /// <summary>
        /// Shows and enables the below-limit box only when limit prices are enabled, without
        /// ticking it.
        /// </summary>
        private void chkEditSalesPrices_Checked(object sender, RoutedEventArgs e)
        {
            if (gVar.SysPara.EnabledSalesLimitPrice)
            {
                this.chkAllowBelowLimitPriceSales.IsEnabled = true; ;
                this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Visible;
               
            }
        }

        /// <summary>
        /// Unticking edit sales prices always disables and clears the below-limit box. It collapses
        /// the box only when limit prices are enabled, because otherwise Permission already
        /// collapsed it.
        /// </summary>
        private void chkEditSalesPrices_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkAllowBelowLimitPriceSales.IsEnabled = false;
            this.chkAllowBelowLimitPriceSales.IsChecked = false;
            if (gVar.SysPara.EnabledSalesLimitPrice)
            {
                this.chkAllowBelowLimitPriceSales.Visibility = Visibility.Collapsed;
            }
        }

        private void chkPrintSq_Checked(object sender, RoutedEventArgs e)
        {

        }
        #region 设置CheckBox

        /// <summary>
        /// Passes dockMain and true to sysFun.SetAllCheckBoxes, and that helper decides which boxes
        /// change. The save still applies its own module, summary and edit-prices gates to whatever
        /// ends up ticked.
        /// </summary>
        private void btnCheckAll_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetAllCheckBoxes(this.dockMain, true);
        }
        /// <summary>
        /// Clears boxes under dockMain through the same helper with false.
        /// </summary>
        private void btnUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetAllCheckBoxes(this.dockMain, false);
        }
        /// <summary>
        /// Passes the word Edit to sysFun.SetCheckBoxesWithName, which picks the boxes to clear by
        /// that name fragment.
        /// </summary>
        private void btnUncheckEdit_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Edit");
        }

        /// <summary>
        /// Delete-related boxes are ticked using the name fragment Delete.
        /// </summary>
        private void btnCheckDelete_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Delete");
        }

        /// <summary>
        /// Counterpart that clears the boxes found with the fragment Delete.
        /// </summary>
        private void btnUncheckDelete_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Delete");
        }

        /// <summary>
        /// Read-only preset. After sysFun.SetCheckBoxesReadOnly runs, the four global flags for
        /// cost, profit, cost recalculation and editing others' vouchers are cleared explicitly.
        /// </summary>
        private void btnReadOnly_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesReadOnly(this.dockMain);
            this.chkViewCost.IsChecked = false;
            this.chkViewProfit.IsChecked = false;
            this.chkRecalculateCost.IsChecked = false;
            this.chkEditVoucherCreatedByOthers.IsChecked = false;
        }

        /// <summary>
        /// Ticks the boxes found with the fragment Edit.
        /// </summary>
        private void btnCheckEdit_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Edit");
        }
        /// <summary>
        /// Ticks the boxes found with the fragment Print.
        /// </summary>
        private void btnCheckPrint_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Print");
        }

        /// <summary>
        /// Clears the boxes found with the fragment Print.
        /// </summary>
        private void btnUncheckPrint_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Print");
        }

        /// <summary>
        /// Ticks the boxes found with the fragment Export. Summary exports still save as 0 unless
        /// their summary view is ticked.
        /// </summary>
        private void btnCheckExport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Export");
        }

        /// <summary>
        /// Clears the boxes found with the fragment Export.
        /// </summary>
        private void btnUncheckExport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Export");

        }
        /// <summary>
        /// Ticks the boxes found with the fragment Import.
        /// </summary>
        private void btnCheckImport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, true, "Import");
        }

        /// <summary>
        /// Clears the boxes found with the fragment Import.
        /// </summary>
        private void btnUncheckImport_Click(object sender, RoutedEventArgs e)
        {
            sysFun.SetCheckBoxesWithName(this.dockMain, false, "Import");
        }
        #endregion


        /// <summary>
        /// Shows the quotation list export box once its summary view is ticked, matching how
        /// LoadRole sets it.
        /// </summary>
        private void chkViewSqListSummary_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSqList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the export box but leaves its tick. btnSave_Click ignores that tick while the
        /// summary view is off.
        /// </summary>
        private void chkViewSqListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSqList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The same summary-then-export visibility rule for sales orders.
        /// </summary>
        private void chkViewSoListSummary_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSoList.Visibility = Visibility.Visible;
        }

        private void chkViewSoListSummary_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSoList.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// The same rule for sales bills. The handler names differ from the checkbox name
        /// chkViewSbListSummary.
        /// </summary>
        private void chkViewSummarySb_Checked(object sender, RoutedEventArgs e)
        {
            this.chkExportSbList.Visibility = Visibility.Visible;
        }

        private void chkViewSummarySb_Unchecked(object sender, RoutedEventArgs e)
        {
            this.chkExportSbList.Visibility = Visibility.Collapsed;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
