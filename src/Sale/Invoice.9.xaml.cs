using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MySql.Data.MySqlClient;
using System.Windows.Threading;
using System.Media;
using System.Resources;
using System.Windows.Markup;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using MaterialDesignThemes.Wpf;

namespace seltalor.Sale
{
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Set to this at the start of InitializeComponent, before the Loaded and Unloaded handlers
        /// are attached.
        /// </summary>
        internal Invoice uc;
        internal DockPanel dockMain;
        internal ScrollViewer srcBottom;
        internal StackPanel spTotalAmount;
        internal TextBlock txtTotalRows;
        internal TextBlock txtTotalQty;
        internal StackPanel spSubtotal;
        internal TextBlock txtSymbolSubtotal;
        internal TextBlock txtSubtotal;
        internal StackPanel spTaxAndRate;
        internal StackPanel spTaxRate;
        internal TextBox txtTaxRate;
        internal TextBlock txtSymbolTax;
        internal TextBlock txtTotalTax;
        internal StackPanel spTaxedSubtotal;
        internal TextBlock txtSymbolTaxedSubtotal;
        internal TextBlock txtTaxedSubtotal;
        internal StackPanel spShipping;
        internal TextBlock txtSymbolShipping;
        internal TextBox txtShipping;
        internal StackPanel spOtherFees;
        internal TextBlock txtSymbolOtherFees;
        /// <summary>
        /// Uses txtShipping_KeyDown for key presses, while its text, focus and blur handlers are
        /// its own. Key handling added for shipping also applies here.
        /// </summary>
        internal TextBox txtOtherFees;
        internal TextBlock txtCodeAndSymbolTotalAmount;
        internal TextBlock txtTotalAmount;
        internal StackPanel spAdjustment;
        internal TextBlock txtSymbolAdjustment;
        internal TextBox txtAdjustment;
        internal TextBlock txtCodeAndSymbolTotalAmountAfterDiscount;
        internal TextBlock txtTotalAmountAfterDiscount;
        internal StackPanel spDeposit;
        internal TextBlock txtSymbolDeposit;
        internal TextBlock txtDepositBalance;
        internal StackPanel spDepositDeduction;
        internal TextBlock txtSymbolDepositDeduction;
        /// <summary>
        /// Uses txtThisPayment_KeyDown for key presses, so keys behave as they do in the payment
        /// boxes. Its text and focus handlers are its own.
        /// </summary>
        internal TextBox txtDepositDeduction;
        internal StackPanel spTotalPaid;
        internal TextBlock txtSymbolTotalPaid;
        internal TextBlock txtTotalPaid;
        internal StackPanel spBalanceDue;
        internal TextBlock txtSymbolBalanceDue;
        internal TextBlock txtBalanceDue;
        internal StackPanel spFastPayment;
        internal StackPanel spWholeSmallChange;
        internal TextBlock txtSymbolActualPaid;
        /// <summary>
        /// Shares the LostFocus, KeyDown and GotFocus handlers of txtThisPayment. Only TextChanged
        /// is separate, so those shared handlers must work for either box.
        /// </summary>
        internal TextBox txtPaymentReceived;
        internal StackPanel spSmallChange;
        internal TextBlock txtSymbolSmallChange;
        internal TextBlock txtSmallChange;
        internal StackPanel spThisPayment;
        internal TextBlock txtSymbolPayment;
        /// <summary>
        /// Its focus and key handlers are also wired to txtPaymentReceived, and its KeyDown handler
        /// also to txtDepositDeduction.
        /// </summary>
        internal TextBox txtThisPayment;
        internal Button btnPayInFull;
        internal StackPanel spOtherPaymentInfo;
        internal ComboBox cboPaymentMode;
        internal Image imgEditPayment;
        internal Image imgAddPayment;
        internal StackPanel spButtons;
        internal Button btnSaveAndNew;
        internal Button btnSave;
        internal StackPanel spPrint;
        /// <summary>
        /// Print, preview and export all call btnPrint_Click. That handler has to tell the action
        /// apart from the sender, so it must be kept in step with these three buttons.
        /// </summary>
        internal Button btnPrint;
        internal Button btnPreview;
        internal Button btnExport;
        internal Button btnPrinter;
        internal PopupBox ppMore;
        internal StackPanel spPrintSB;
        /// <summary>
        /// Print, preview and export of the statement all call btnPrintSB_Click, which has to tell
        /// them apart by sender.
        /// </summary>
        internal Button btnPrintSB;
        internal Button btnPreviewSB;
        internal Button btnExportSB;
        internal Button btnPrinterSB;
        internal StackPanel spPrintDN;
        /// <summary>
        /// Print, preview and export of the delivery note all call btnPrintDN_Click, which has to
        /// tell them apart by sender.
        /// </summary>
        internal Button btnPrintDN;
        internal Button btnPreviewDN;
        internal Button btnExportDN;
        internal Button btnPrinterDN;
        internal Button btnQuery;
        internal Button btnNew;
        internal ScrollViewer scrMain;
        internal StackPanel spMain;
        internal StackPanel spNo;
        internal StackPanel spInvoiceNo;
        /// <summary>
        /// Uses the same mouse-down and mouse-leave handlers as txtVoucherNo, so both numbers react
        /// alike.
        /// </summary>
        internal TextBlock txtInvoiceNo;
        internal StackPanel spBillNo;
        internal TextBlock txtSBNoTitle;
        internal TextBlock txtVoucherNo;
        internal StackPanel spOrderVoucherNo;
        internal TextBlock txtOrderVoucherNo;
        internal ComboBox cboCustomer;
        internal MenuItem mnuitemRefreshCS;
        internal Image imgAddCustomer;
        internal StackPanel spPriceType;
        internal TextBlock txtPriceType;
        internal StackPanel spWholeExRate;
        internal StackPanel spCSCurrencyCode;
        internal TextBlock txtCSCurrencyCode1;
        internal StackPanel spExRateAndEdit;
        internal TextBlock txtCSCurrencyCode2;
        internal TextBlock txtExRate;
        internal TextBlock txtPrimary;
        internal Image imgModifyExRate;
        internal ComboBox cboSales;
        internal ComboBox cboDeliveryWay;
        internal ComboBox cboDeliveryStatus;
        internal DatePicker dateVoucher;
        internal StackPanel spTime;
        internal ComboBox cboHour;
        internal ComboBox cboMinute;
        internal ComboBox cboSecond;
        internal StackPanel spCustomeFields;
        internal TextBox txtCustomField1;
        internal TextBox txtCustomField2;
        internal TextBox txtCustomField3;
        internal TextBox txtCustomField4;
        internal TextBox txtCustomField5;
        internal ComboBox cboCustomerAddr;
        internal ComboBox cboCustomerContact;
        internal TextBox txtCustomerTel;
        internal TextBox txtCustomerFax;
        internal TextBox txtCustomerPONo;
        internal ComboBox cboPaymentTerms;
        internal ComboBox cboRoute;
        internal DatePicker dateDelivery;
        internal TextBox txtKeywords;
        internal Button btnSelectGoods;
        internal CheckBox chkSynWarehouse;
        internal CheckBox chkSynQTY;
        internal CheckBox chkSynDiscountRate;
        internal CheckBox chkSynBatchNo;
        internal CheckBox chkShowInventory;
        internal ComboBox cboIsTaxInclusive;
        /// <summary>
        /// Mouse wheel, key and mouse-leave are caught on the preview or leave events, before the
        /// grid's own handling runs.
        /// </summary>
        internal DataGrid grd;
        internal ContextMenu menu;
        internal MenuItem mnuitemCopyCell;
        internal MenuItem mnuitemClearList;
        internal Popup popSearchGoods;
        internal Border border;
        internal StackPanel spResult;
        internal ListView lsvSearchGoods;
        internal TextBlock txtTotalRecords;
        internal TextBlock txtCurPage;
        internal TextBlock txtTotalPage;
        internal Image imgPrevPage;
        internal Image imgNextPage;
        internal Button btnHidePopup;
        internal TextBox txtDesc;

        /// <summary>
        /// Creates every control in code and wires its handlers. Only dockMain becomes the
        /// control's Content. Several inputs share a handler, so any change to a shared handler
        /// reaches every control wired to it.
        /// </summary>
        public void InitializeComponent()
        {
            uc = this;
            uc.Loaded += uc_Loaded;
            uc.Unloaded += uc_Unloaded;

            dockMain = new DockPanel();
            Content = dockMain;
            srcBottom = new ScrollViewer();
            spTotalAmount = new StackPanel();
            txtTotalRows = new TextBlock();
            txtTotalQty = new TextBlock();
            spSubtotal = new StackPanel();
            txtSymbolSubtotal = new TextBlock();
            txtSubtotal = new TextBlock();
            spTaxAndRate = new StackPanel();
            spTaxRate = new StackPanel();

            txtTaxRate = new TextBox();
            txtTaxRate.TextChanged += txtTaxRate_TextChanged;
            txtTaxRate.KeyDown += txtTaxRate_KeyDown;
            txtTaxRate.GotFocus += txtTaxRate_GotFocus;
            txtTaxRate.LostFocus += txtTaxRate_LostFocus;

            txtSymbolTax = new TextBlock();
            txtTotalTax = new TextBlock();
            spTaxedSubtotal = new StackPanel();
            txtSymbolTaxedSubtotal = new TextBlock();
            txtTaxedSubtotal = new TextBlock();
            spShipping = new StackPanel();
            txtSymbolShipping = new TextBlock();

            txtShipping = new TextBox();
            txtShipping.TextChanged += txtShipping_TextChanged;
            txtShipping.GotFocus += txtShipping_GotFocus;
            txtShipping.LostFocus += txtShipping_LostFocus;
            txtShipping.KeyDown += txtShipping_KeyDown;

            spOtherFees = new StackPanel();
            txtSymbolOtherFees = new TextBlock();

            txtOtherFees = new TextBox();
            txtOtherFees.TextChanged += txtOtherFees_TextChanged;
            txtOtherFees.KeyDown += txtShipping_KeyDown;
            txtOtherFees.GotFocus += txtOtherFees_GotFocus;
            txtOtherFees.LostFocus += txtOtherFees_LostFocus;

            txtCodeAndSymbolTotalAmount = new TextBlock();
            txtTotalAmount = new TextBlock();
            spAdjustment = new StackPanel();
            txtSymbolAdjustment = new TextBlock();

            txtAdjustment = new TextBox();
            txtAdjustment.GotFocus += txtAdjustment_GotFocus;
            txtAdjustment.LostFocus += txtAdjustment_LostFocus;
            txtAdjustment.KeyDown += txtAdjustment_KeyDown;
            txtAdjustment.TextChanged += txtAdjustment_TextChanged;

            txtCodeAndSymbolTotalAmountAfterDiscount = new TextBlock();
            txtTotalAmountAfterDiscount = new TextBlock();
            spDeposit = new StackPanel();
            txtSymbolDeposit = new TextBlock();
            txtDepositBalance = new TextBlock();
            spDepositDeduction = new StackPanel();
            txtSymbolDepositDeduction = new TextBlock();

            txtDepositDeduction = new TextBox();
            txtDepositDeduction.KeyDown += txtThisPayment_KeyDown;
            txtDepositDeduction.TextChanged += txtDepositDeduction_TextChanged;
            txtDepositDeduction.LostFocus += txtDepositDeduction_LostFocus;
            txtDepositDeduction.GotFocus += txtDepositDeduction_GotFocus;

            spTotalPaid = new StackPanel();
            txtSymbolTotalPaid = new TextBlock();
            txtTotalPaid = new TextBlock();
            spBalanceDue = new StackPanel();
            txtSymbolBalanceDue = new TextBlock();
            txtBalanceDue = new TextBlock();
            spFastPayment = new StackPanel();
            spWholeSmallChange = new StackPanel();
            txtSymbolActualPaid = new TextBlock();

            txtPaymentReceived = new TextBox();
            txtPaymentReceived.TextChanged += txtPaymentReceived_TextChanged;
            txtPaymentReceived.LostFocus += txtThisPayment_LostFocus;
            txtPaymentReceived.KeyDown += txtThisPayment_KeyDown;
            txtPaymentReceived.GotFocus += txtThisPayment_GotFocus;

            spSmallChange = new StackPanel();
            txtSymbolSmallChange = new TextBlock();
            txtSmallChange = new TextBlock();
            spThisPayment = new StackPanel();
            txtSymbolPayment = new TextBlock();

            txtThisPayment = new TextBox();
            txtThisPayment.TextChanged += txtThisPayment_TextChanged;
            txtThisPayment.LostFocus += txtThisPayment_LostFocus;
            txtThisPayment.KeyDown += txtThisPayment_KeyDown;
            txtThisPayment.GotFocus += txtThisPayment_GotFocus;

            btnPayInFull = new Button();
            btnPayInFull.Click += btnPayInFull_Click;

            spOtherPaymentInfo = new StackPanel();

            cboPaymentMode = new ComboBox();
            cboPaymentMode.SelectionChanged += cboPaymentMode_SelectionChanged;

            imgEditPayment = new Image();
            imgEditPayment.MouseLeftButtonDown += imgEditPayment_MouseLeftButtonDown;

            imgAddPayment = new Image();
            imgAddPayment.MouseLeftButtonDown += imgAddPayment_MouseLeftButtonDown;

            spButtons = new StackPanel();

            btnSaveAndNew = new Button();
            btnSaveAndNew.Click += btnSaveAndNew_Click;

            btnSave = new Button();
            btnSave.Click += btnSave_Click;

            spPrint = new StackPanel();

            btnPrint = new Button();
            btnPrint.Click += btnPrint_Click;

            btnPreview = new Button();
            btnPreview.Click += btnPrint_Click;

            btnExport = new Button();
            btnExport.Click += btnPrint_Click;

            btnPrinter = new Button();
            btnPrinter.Click += btnPrinter_Click;

            ppMore = new PopupBox();
            spPrintSB = new StackPanel();

            btnPrintSB = new Button();
            btnPrintSB.Click += btnPrintSB_Click;

            btnPreviewSB = new Button();
            btnPreviewSB.Click += btnPrintSB_Click;

            btnExportSB = new Button();
            btnExportSB.Click += btnPrintSB_Click;

            btnPrinterSB = new Button();
            btnPrinterSB.Click += btnPrinterSB_Click;

            spPrintDN = new StackPanel();

            btnPrintDN = new Button();
            btnPrintDN.Click += btnPrintDN_Click;

            btnPreviewDN = new Button();
            btnPreviewDN.Click += btnPrintDN_Click;

            btnExportDN = new Button();
            btnExportDN.Click += btnPrintDN_Click;

            btnPrinterDN = new Button();
            btnPrinterDN.Click += btnPrinterDN_Click;

            btnQuery = new Button();
            btnQuery.Click += btnQuery_Click;

            btnNew = new Button();
            btnNew.Click += btnNew_Click;

            scrMain = new ScrollViewer();
            scrMain.PreviewMouseWheel += scrMain_PreviewMouseWheel;

            spMain = new StackPanel();
            spNo = new StackPanel();
            spInvoiceNo = new StackPanel();

            txtInvoiceNo = new TextBlock();
            txtInvoiceNo.MouseLeftButtonDown += txtVoucherNo_MouseLeftButtonDown;
            txtInvoiceNo.MouseLeave += txtVoucherNo_MouseLeave;

            spBillNo = new StackPanel();
            txtSBNoTitle = new TextBlock();

            txtVoucherNo = new TextBlock();
            txtVoucherNo.MouseLeftButtonDown += txtVoucherNo_MouseLeftButtonDown;
            txtVoucherNo.MouseLeave += txtVoucherNo_MouseLeave;

            spOrderVoucherNo = new StackPanel();

            txtOrderVoucherNo = new TextBlock();
            txtOrderVoucherNo.MouseLeftButtonDown += txtOrderVoucherNo_MouseLeftButtonDown;
            txtOrderVoucherNo.MouseLeave += txtOrderVoucherNo_MouseLeave;

            cboCustomer = new ComboBox();
            cboCustomer.SelectionChanged += cboCustomer_SelectionChanged;
            cboCustomer.KeyUp += cboCustomer_KeyUp;
            cboCustomer.PreviewMouseLeftButtonDown += cboCustomer_PreviewMouseLeftButtonDown;
            cboCustomer.GotFocus += cboCustomer_GotFocus;
            cboCustomer.LostFocus += cboCustomer_LostFocus;

            mnuitemRefreshCS = new MenuItem();
            mnuitemRefreshCS.Click += mnuitemRefreshCS_Click;

            imgAddCustomer = new Image();
            imgAddCustomer.MouseLeftButtonDown += imgAddCustomer_MouseLeftButtonDown;

            spPriceType = new StackPanel();
            txtPriceType = new TextBlock();
            spWholeExRate = new StackPanel();
            spCSCurrencyCode = new StackPanel();
            txtCSCurrencyCode1 = new TextBlock();
            spExRateAndEdit = new StackPanel();
            txtCSCurrencyCode2 = new TextBlock();
            txtExRate = new TextBlock();
            txtPrimary = new TextBlock();

            imgModifyExRate = new Image();
            imgModifyExRate.MouseLeftButtonDown += imgModifyExRate_MouseLeftButtonDown;

            cboSales = new ComboBox();
            cboSales.SelectionChanged += cboSales_SelectionChanged;

            cboDeliveryWay = new ComboBox();
            cboDeliveryWay.SelectionChanged += cboDeliveryWay_SelectionChanged;

            cboDeliveryStatus = new ComboBox();
            dateVoucher = new DatePicker();
            spTime = new StackPanel();
            cboHour = new ComboBox();
            cboMinute = new ComboBox();
            cboSecond = new ComboBox();
            spCustomeFields = new StackPanel();
            txtCustomField1 = new TextBox();
            txtCustomField2 = new TextBox();
            txtCustomField3 = new TextBox();
            txtCustomField4 = new TextBox();
            txtCustomField5 = new TextBox();

            cboCustomerAddr = new ComboBox();
            cboCustomerAddr.PreviewMouseLeftButtonDown += cboCustomerAddr_PreviewMouseLeftButtonDown;
            cboCustomerAddr.SelectionChanged += cboCustomerAddr_SelectionChanged;

            cboCustomerContact = new ComboBox();
            cboCustomerContact.SelectionChanged += cboCustomerContact_SelectionChanged;
            cboCustomerContact.PreviewMouseLeftButtonDown += cboCustomerContact_PreviewMouseLeftButtonDown;

            txtCustomerTel = new TextBox();
            txtCustomerFax = new TextBox();
            txtCustomerPONo = new TextBox();

            cboPaymentTerms = new ComboBox();
            cboPaymentTerms.PreviewMouseLeftButtonDown += cboPaymentTerms_PreviewMouseLeftButtonDown;

            cboRoute = new ComboBox();
            cboRoute.SelectionChanged += cboRoute_SelectionChanged;

            dateDelivery = new DatePicker();

            txtKeywords = new TextBox();
            txtKeywords.KeyDown += txtKeywords_KeyDown;

            btnSelectGoods = new Button();
            btnSelectGoods.Click += btnSelectGoods_Click;

            chkSynWarehouse = new CheckBox();
            chkSynQTY = new CheckBox();
            chkSynDiscountRate = new CheckBox();
            chkSynBatchNo = new CheckBox();

            chkShowInventory = new CheckBox();
            chkShowInventory.Checked += chkShowInventory_Checked;
            chkShowInventory.Unchecked += chkShowInventory_Unchecked;

            cboIsTaxInclusive = new ComboBox();
            cboIsTaxInclusive.SelectionChanged += cboIsTaxInclusive_SelectionChanged;

            grd = new DataGrid();
            grd.PreviewMouseWheel += grd_PreviewMouseWheel;
            grd.PreviewKeyDown += grd_PreviewKeyDown;
            grd.MouseLeave += grd_MouseLeave;

            menu = new ContextMenu();

            mnuitemCopyCell = new MenuItem();
            mnuitemCopyCell.Click += mnuitemCopyCell_Click;

            mnuitemClearList = new MenuItem();
            mnuitemClearList.Click += mnuitemClearList_Click;

            popSearchGoods = new Popup();
            border = new Border();
            spResult = new StackPanel();

            lsvSearchGoods = new ListView();
            lsvSearchGoods.PreviewKeyDown += lsv_PreviewKeyDown;
            lsvSearchGoods.MouseDoubleClick += lsv_MouseDoubleClick;
            lsvSearchGoods.SelectionChanged += lsv_SelectionChanged;
            lsvSearchGoods.KeyDown += lsv_KeyDown;

            txtTotalRecords = new TextBlock();
            txtCurPage = new TextBlock();
            txtTotalPage = new TextBlock();

            imgPrevPage = new Image();
            imgPrevPage.MouseLeftButtonDown += imgPrevPage_MouseLeftButtonDown;

            imgNextPage = new Image();
            imgNextPage.MouseLeftButtonDown += imgNextPage_MouseLeftButtonDown;

            btnHidePopup = new Button();
            btnHidePopup.Click += btnHidePopup_Click;

            txtDesc = new TextBox();
        }
    }
}
