/*
 * Builds the whole sales invoice screen in code instead of markup. InitializeComponent creates
 * every control and attaches its handlers, then calls PlaceControls, which only sets layout
 * properties and nests those same instances. It must therefore run after every field has been
 * assigned. AddRow and NewLabel assemble horizontal rows, and Icon loads the packaged images. The
 * NewCell* and Add*Column helpers build the goods grid's cell templates in a fixed column order.
 * Cells in the goods grid bind their Tag to the row's SN, and that is how shared handlers tell
 * rows apart.
 */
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
        /// <summary>
        /// Becomes the control's Content. srcBottom is docked to the bottom and scrMain is added
        /// after it, so with DockPanel's default LastChildFill, scrMain fills whatever height is
        /// left.
        /// </summary>
        internal DockPanel dockMain;
        /// <summary>
        /// Scrolls on demand in both directions. It holds one vertical panel whose three rows are,
        /// from top to bottom, the totals, the deposit and payment strip, and the buttons.
        /// </summary>
        internal ScrollViewer srcBottom;
        /// <summary>
        /// Top row of the bottom area. It nests spSubtotal, spTaxAndRate, spTaxedSubtotal,
        /// spShipping, spOtherFees and spAdjustment among its own captions, so collapsing one of
        /// those panels hides its caption and value together.
        /// </summary>
        internal StackPanel spTotalAmount;
        internal TextBlock txtTotalRows;
        internal TextBlock txtTotalQty;
        internal StackPanel spSubtotal;
        internal TextBlock txtSymbolSubtotal;
        internal TextBlock txtSubtotal;
        internal StackPanel spTaxAndRate;
        /// <summary>
        /// Nested inside spTaxAndRate, so the rate input can be collapsed while the tax amount next
        /// to it stays visible.
        /// </summary>
        internal StackPanel spTaxRate;
        /// <summary>
        /// Its KeyDown handler, txtTaxRate_KeyDown, is also attached to the per-row tax rate cell
        /// in grid column 15, so both inputs share that key handling.
        /// </summary>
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
        /// <summary>
        /// Sits in the totals row between Total and Grand total.
        /// </summary>
        internal TextBox txtAdjustment;
        internal TextBlock txtCodeAndSymbolTotalAmountAfterDiscount;
        internal TextBlock txtTotalAmountAfterDiscount;
        /// <summary>
        /// Shown in one row with the deposit deduction, total paid and balance due groups. That row
        /// is an unnamed StackPanel.
        /// </summary>
        internal StackPanel spDeposit;
        internal TextBlock txtSymbolDeposit;
        /// <summary>
        /// A TextBlock, so it only displays the balance. The amount taken from the deposit is typed
        /// into txtDepositDeduction.
        /// </summary>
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
        /// <summary>
        /// Holds, from left to right, the received-and-change group, the this-payment group and the
        /// payment mode group.
        /// </summary>
        internal StackPanel spFastPayment;
        /// <summary>
        /// Nests spSmallChange after the received box, so the change figure can be collapsed
        /// without hiding the received amount.
        /// </summary>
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
        /// <summary>
        /// Items are shown by payment_mode_name, and SelectedValue returns their payment_mode_id.
        /// </summary>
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
        /// <summary>
        /// Its PopupContent is a vertical panel holding the statement row and the delivery note
        /// row, so those eight buttons are reachable only by opening this popup.
        /// </summary>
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
        /// <summary>
        /// Its PreviewMouseWheel tunnels from this ancestor before grd's own PreviewMouseWheel. If
        /// this handler marks the event handled, the grid's handler does not run for that wheel
        /// turn.
        /// </summary>
        internal ScrollViewer scrMain;
        internal StackPanel spMain;
        /// <summary>
        /// Groups the invoice, voucher and sales order number panels into one row at the top of
        /// spMain.
        /// </summary>
        internal StackPanel spNo;
        internal StackPanel spInvoiceNo;
        /// <summary>
        /// Uses the same mouse-down and mouse-leave handlers as txtVoucherNo, so both numbers react
        /// alike.
        /// </summary>
        internal TextBlock txtInvoiceNo;
        internal StackPanel spBillNo;
        /// <summary>
        /// Unlike other captions it is kept as a field, so its text can be replaced after layout.
        /// Its margin of 5,0,2,0 copies NewLabel's.
        /// </summary>
        internal TextBlock txtSBNoTitle;
        internal TextBlock txtVoucherNo;
        internal StackPanel spOrderVoucherNo;
        internal TextBlock txtOrderVoucherNo;
        /// <summary>
        /// Editable, so typed text goes into the box's text part, where KeyUp fires. Items are
        /// shown by name and SelectedValue returns their id. The right-click menu holds only the
        /// Refresh item.
        /// </summary>
        internal ComboBox cboCustomer;
        internal MenuItem mnuitemRefreshCS;
        internal Image imgAddCustomer;
        internal StackPanel spPriceType;
        internal TextBlock txtPriceType;
        /// <summary>
        /// Groups the currency code panel and the rate line, so the whole exchange-rate area can be
        /// collapsed at once.
        /// </summary>
        internal StackPanel spWholeExRate;
        internal StackPanel spCSCurrencyCode;
        internal TextBlock txtCSCurrencyCode1;
        internal StackPanel spExRateAndEdit;
        /// <summary>
        /// Second display of the customer currency code, used inside the rate line. The first copy
        /// sits in spCSCurrencyCode.
        /// </summary>
        internal TextBlock txtCSCurrencyCode2;
        internal TextBlock txtExRate;
        internal TextBlock txtPrimary;
        internal Image imgModifyExRate;
        /// <summary>
        /// Items are shown by fullname, and SelectedValue returns their user_id.
        /// </summary>
        internal ComboBox cboSales;
        internal ComboBox cboDeliveryWay;
        /// <summary>
        /// Uses the same note and row_id paths as cboDeliveryWay, but no selection handler is
        /// attached to it here.
        /// </summary>
        internal ComboBox cboDeliveryStatus;
        /// <summary>
        /// Holds only the date. The time of day comes from cboHour, cboMinute and cboSecond, placed
        /// right after it in spTime. No items are added to those three boxes here.
        /// </summary>
        internal DatePicker dateVoucher;
        internal StackPanel spTime;
        internal ComboBox cboHour;
        internal ComboBox cboMinute;
        internal ComboBox cboSecond;
        /// <summary>
        /// Five boxes with no captions, each at least 100 wide with 2 on either side.
        /// </summary>
        internal StackPanel spCustomeFields;
        internal TextBox txtCustomField1;
        internal TextBox txtCustomField2;
        internal TextBox txtCustomField3;
        internal TextBox txtCustomField4;
        internal TextBox txtCustomField5;
        /// <summary>
        /// Editable, so an address that is not in the list can be typed in. Items are shown by
        /// address and SelectedValue returns their address_id.
        /// </summary>
        internal ComboBox cboCustomerAddr;
        internal ComboBox cboCustomerContact;
        internal TextBox txtCustomerTel;
        internal TextBox txtCustomerFax;
        internal TextBox txtCustomerPONo;
        internal ComboBox cboPaymentTerms;
        /// <summary>
        /// Items are shown by note, and SelectedValue returns their row_id.
        /// </summary>
        internal ComboBox cboRoute;
        internal DatePicker dateDelivery;
        internal TextBox txtKeywords;
        internal Button btnSelectGoods;
        /// <summary>
        /// Unlike chkShowInventory, no Checked or Unchecked handler is attached to this box or the
        /// three after it.
        /// </summary>
        internal CheckBox chkSynWarehouse;
        internal CheckBox chkSynQTY;
        internal CheckBox chkSynDiscountRate;
        internal CheckBox chkSynBatchNo;
        internal CheckBox chkShowInventory;
        /// <summary>
        /// Items are shown by text and SelectedValue returns their id. It is the last control in
        /// the keyword row.
        /// </summary>
        internal ComboBox cboIsTaxInclusive;
        /// <summary>
        /// Mouse wheel, key and mouse-leave are caught on the preview or leave events, before the
        /// grid's own handling runs.
        /// </summary>
        internal DataGrid grd;
        /// <summary>
        /// Set as grd's ContextMenu, holding Copy and then Clear list.
        /// </summary>
        internal ContextMenu menu;
        internal MenuItem mnuitemCopyCell;
        internal MenuItem mnuitemClearList;
        /// <summary>
        /// StaysOpen is true, so clicking elsewhere leaves it open. btnHidePopup sits at the end of
        /// its footer row.
        /// </summary>
        internal Popup popSearchGoods;
        internal Border border;
        internal StackPanel spResult;
        /// <summary>
        /// Limited to 300 high. Columns are a clickable picture bound to small_pic, then code,
        /// name, model and spec as plain read-only text.
        /// </summary>
        internal ListView lsvSearchGoods;
        internal TextBlock txtTotalRecords;
        internal TextBlock txtCurPage;
        internal TextBlock txtTotalPage;
        internal Image imgPrevPage;
        internal Image imgNextPage;
        internal Button btnHidePopup;
        /// <summary>
        /// Wraps text and accepts Enter, so Enter inserts a line break rather than leaving the box.
        /// </summary>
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

            cboPaymentMode = new ComboBox() { DisplayMemberPath = "payment_mode_name", SelectedValuePath = "payment_mode_id" };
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

            cboCustomer = new ComboBox() { DisplayMemberPath = "name", SelectedValuePath = "id" };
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

            cboSales = new ComboBox() { DisplayMemberPath = "fullname", SelectedValuePath = "user_id" };
            cboSales.SelectionChanged += cboSales_SelectionChanged;

            cboDeliveryWay = new ComboBox() { DisplayMemberPath = "note", SelectedValuePath = "row_id" };
            cboDeliveryWay.SelectionChanged += cboDeliveryWay_SelectionChanged;

            cboDeliveryStatus = new ComboBox() { DisplayMemberPath = "note", SelectedValuePath = "row_id" };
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

            cboCustomerAddr = new ComboBox() { DisplayMemberPath = "address", SelectedValuePath = "address_id" };
            cboCustomerAddr.PreviewMouseLeftButtonDown += cboCustomerAddr_PreviewMouseLeftButtonDown;
            cboCustomerAddr.SelectionChanged += cboCustomerAddr_SelectionChanged;

            cboCustomerContact = new ComboBox() { DisplayMemberPath = "contact", SelectedValuePath = "row_id" };
            cboCustomerContact.SelectionChanged += cboCustomerContact_SelectionChanged;
            cboCustomerContact.PreviewMouseLeftButtonDown += cboCustomerContact_PreviewMouseLeftButtonDown;

            txtCustomerTel = new TextBox();
            txtCustomerFax = new TextBox();
            txtCustomerPONo = new TextBox();

            cboPaymentTerms = new ComboBox() { DisplayMemberPath = "note", SelectedValuePath = "row_id" };
            cboPaymentTerms.PreviewMouseLeftButtonDown += cboPaymentTerms_PreviewMouseLeftButtonDown;

            cboRoute = new ComboBox() { DisplayMemberPath = "note", SelectedValuePath = "row_id" };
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

            cboIsTaxInclusive = new ComboBox() { DisplayMemberPath = "text", SelectedValuePath = "id" };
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

            PlaceControls();
        }

        /// <summary>
        /// Makes a caption centred vertically with 5 on the left and 2 on the right. No reference
        /// is kept, so these captions cannot be changed later.
        /// </summary>
        private static TextBlock NewLabel(string strText)
        {
            return new TextBlock() { Text = strText, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 2, 0) };
        }

        /// <summary>
        /// Turns sp into a horizontal row with 2 above and below, then appends the children in
        /// argument order. It attaches the row to pnlParent only when pnlParent is given. Passing
        /// null builds a group that becomes visible once it is passed as a child to an outer
        /// AddRow. A WPF element can have only one parent, so adding the same control in two calls
        /// throws.
        /// </summary>
        private static StackPanel AddRow(Panel pnlParent, StackPanel sp, params UIElement[] children)
        {
            sp.Orientation = Orientation.Horizontal;
            sp.Margin = new Thickness(0, 2, 0, 2);
            foreach (UIElement child in children)
            {
                sp.Children.Add(child);
            }
            // Null means the row is a nested group whose parent is set by a later call.
            if (pnlParent != null)
            {
                pnlParent.Children.Add(sp);
            }
            return sp;
        }

        /// <summary>
        /// Puts the controls created above into the screen: totals, payment and buttons docked at
        /// the bottom in srcBottom, the header fields, goods grid and description in scrMain.
        /// </summary>
        private void PlaceControls()
        {
            // bottom: totals
            StackPanel spBottom = new StackPanel();
            // Auto shows each scroll bar only when the bottom content is larger than the space it
            // gets.
            srcBottom.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            srcBottom.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            srcBottom.Content = spBottom;
            DockPanel.SetDock(srcBottom, Dock.Bottom);
            // Must be added before scrMain. With LastChildFill, the child added last takes the
            // remaining space, so swapping the order would let the bottom area fill the screen.
            dockMain.Children.Add(srcBottom);

            // Minimum widths keep the boxes visible and clickable while they are still empty.
            txtTaxRate.MinWidth = 50;
            txtShipping.MinWidth = 60;
            txtOtherFees.MinWidth = 60;
            txtAdjustment.MinWidth = 60;
            // The % sign is a plain TextBlock with no margin, so it sits right against the rate
            // box.
            AddRow(null, spTaxRate, NewLabel("Tax rate:"), txtTaxRate, new TextBlock() { Text = "%" });
            AddRow(null, spTaxAndRate, spTaxRate, NewLabel("Tax:"), txtSymbolTax, txtTotalTax);
            AddRow(null, spSubtotal, NewLabel("Subtotal:"), txtSymbolSubtotal, txtSubtotal);
            AddRow(null, spTaxedSubtotal, NewLabel("Taxed subtotal:"), txtSymbolTaxedSubtotal, txtTaxedSubtotal);
            AddRow(null, spShipping, NewLabel("Shipping:"), txtSymbolShipping, txtShipping);
            AddRow(null, spOtherFees, NewLabel("Other fees:"), txtSymbolOtherFees, txtOtherFees);
            AddRow(null, spAdjustment, NewLabel("Adjustment:"), txtSymbolAdjustment, txtAdjustment);
            // Children are shown left to right in argument order, e.g. Rows, Qty, Subtotal, tax,
            // taxed subtotal, shipping, other fees, Total, adjustment, Grand total.
            AddRow(spBottom, spTotalAmount, NewLabel("Rows:"), txtTotalRows, NewLabel("Qty:"), txtTotalQty, spSubtotal, spTaxAndRate, spTaxedSubtotal,
                spShipping, spOtherFees, NewLabel("Total:"), txtCodeAndSymbolTotalAmount, txtTotalAmount, spAdjustment,
                NewLabel("Grand total:"), txtCodeAndSymbolTotalAmountAfterDiscount, txtTotalAmountAfterDiscount);

            // bottom: deposit and payment
            txtDepositDeduction.MinWidth = 60;
            txtPaymentReceived.MinWidth = 60;
            txtThisPayment.MinWidth = 60;
            cboPaymentMode.MinWidth = 100;
            btnPayInFull.Content = "Pay in full";
            // Icon maps "edit" to Images/edit.png among the application's pack resources.
            imgEditPayment.Source = Icon("edit");
            imgEditPayment.Width = 16;
            imgEditPayment.Height = 16;
            imgAddPayment.Source = Icon("add");
            imgAddPayment.Width = 16;
            imgAddPayment.Height = 16;
            AddRow(null, spDeposit, NewLabel("Deposit:"), txtSymbolDeposit, txtDepositBalance);
            AddRow(null, spDepositDeduction, NewLabel("Deposit deduction:"), txtSymbolDepositDeduction, txtDepositDeduction);
            AddRow(null, spTotalPaid, NewLabel("Total paid:"), txtSymbolTotalPaid, txtTotalPaid);
            AddRow(null, spBalanceDue, NewLabel("Balance due:"), txtSymbolBalanceDue, txtBalanceDue);
            // The deposit row has no field, because nothing needs to reach the row itself. Only
            // its four nested groups are fields.
            AddRow(spBottom, new StackPanel(), spDeposit, spDepositDeduction, spTotalPaid, spBalanceDue);
            AddRow(null, spSmallChange, NewLabel("Change:"), txtSymbolSmallChange, txtSmallChange);
            // spSmallChange comes after the received box, so the change shown sits next to the
            // amount handed over.
            AddRow(null, spWholeSmallChange, NewLabel("Received:"), txtSymbolActualPaid, txtPaymentReceived, spSmallChange);
            AddRow(null, spThisPayment, NewLabel("This payment:"), txtSymbolPayment, txtThisPayment, btnPayInFull);
            AddRow(null, spOtherPaymentInfo, NewLabel("Payment mode:"), cboPaymentMode, imgEditPayment, imgAddPayment);
            // The third row of the bottom area.
            AddRow(spBottom, spFastPayment, spWholeSmallChange, spThisPayment, spOtherPaymentInfo);

            // bottom: buttons
            btnSaveAndNew.Content = "Save and New";
            btnSave.Content = "Save";
            btnPrint.Content = "Print";
            // The three print groups use the same Tag values: 1 for print, 2 for preview and 3 for
            // export. Tag holds these as strings, so a comparison with the number 1 would not
            // match.
            btnPrint.Tag = "1";
            btnPreview.Content = "Preview";
            btnPreview.Tag = "2";
            btnExport.Content = "Export";
            btnExport.Tag = "3";
            // No Tag, and its own handler, btnPrinter_Click, rather than the shared print handler.
            btnPrinter.Content = "Printer";
            btnPrintSB.Content = "Print bill";
            btnPrintSB.Tag = "1";
            btnPreviewSB.Content = "Preview bill";
            btnPreviewSB.Tag = "2";
            btnExportSB.Content = "Export bill";
            btnExportSB.Tag = "3";
            btnPrinterSB.Content = "Printer";
            btnPrintDN.Content = "Print delivery note";
            btnPrintDN.Tag = "1";
            btnPreviewDN.Content = "Preview delivery note";
            btnPreviewDN.Tag = "2";
            btnExportDN.Content = "Export delivery note";
            btnExportDN.Tag = "3";
            btnPrinterDN.Content = "Printer";
            btnQuery.Content = "Query";
            btnNew.Content = "New";
            AddRow(null, spPrint, btnPrint, btnPreview, btnExport, btnPrinter);
            AddRow(null, spPrintSB, btnPrintSB, btnPreviewSB, btnExportSB, btnPrinterSB);
            AddRow(null, spPrintDN, btnPrintDN, btnPreviewDN, btnExportDN, btnPrinterDN);
            // A StackPanel is vertical by default, so the statement row appears above the delivery
            // note row inside the popup.
            StackPanel spMore = new StackPanel();
            spMore.Children.Add(spPrintSB);
            spMore.Children.Add(spPrintDN);
            ppMore.PopupContent = spMore;
            // Last row of the bottom area. ppMore sits between the main print row and the Query
            // button.
            AddRow(spBottom, spButtons, btnSaveAndNew, btnSave, spPrint, ppMore, btnQuery, btnNew);
            // Only these buttons get a margin of 2. The statement and delivery note buttons in the
            // popup keep the default margin.
            foreach (UIElement element in new UIElement[] { btnSaveAndNew, btnSave, btnPrint, btnPreview, btnExport, btnPrinter, btnQuery, btnNew })
            {
                ((Button)element).Margin = new Thickness(2);
            }

            // main part: header fields
            scrMain.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrMain.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrMain.Content = spMain;
            // Added after srcBottom, so it is the DockPanel's fill child and takes the height left
            // above the bottom area.
            dockMain.Children.Add(scrMain);
            spMain.Margin = new Thickness(5);

            // The invoice, voucher and sales order numbers each keep their own panel, so each can
            // be collapsed on its own inside spNo.
            AddRow(null, spInvoiceNo, NewLabel("Invoice No.:"), txtInvoiceNo);
            txtSBNoTitle.Text = "Voucher No.:";
            txtSBNoTitle.Margin = new Thickness(5, 0, 2, 0);
            AddRow(null, spBillNo, txtSBNoTitle, txtVoucherNo);
            AddRow(null, spOrderVoucherNo, NewLabel("Sales order No.:"), txtOrderVoucherNo);
            AddRow(spMain, spNo, spInvoiceNo, spBillNo, spOrderVoucherNo);

            cboCustomer.MinWidth = 200;
            cboCustomer.IsEditable = true;
            // A new menu holding only the Refresh item. It is separate from the grid's menu.
            cboCustomer.ContextMenu = new ContextMenu();
            mnuitemRefreshCS.Header = "Refresh";
            cboCustomer.ContextMenu.Items.Add(mnuitemRefreshCS);
            imgAddCustomer.Source = Icon("add");
            imgAddCustomer.Width = 16;
            imgAddCustomer.Height = 16;
            imgModifyExRate.Source = Icon("edit");
            imgModifyExRate.Width = 16;
            imgModifyExRate.Height = 16;
            AddRow(null, spPriceType, NewLabel("Price type:"), txtPriceType);
            AddRow(null, spCSCurrencyCode, NewLabel("Currency:"), txtCSCurrencyCode1);
            // Reads left to right as "1", the currency code, "=", the rate, txtPrimary and the
            // edit icon.
            AddRow(null, spExRateAndEdit, NewLabel("1"), txtCSCurrencyCode2, NewLabel("="), txtExRate, txtPrimary, imgModifyExRate);
            AddRow(null, spWholeExRate, spCSCurrencyCode, spExRateAndEdit);
            // Customer row, unnamed. It also carries the price type and the exchange-rate group.
            AddRow(spMain, new StackPanel(), NewLabel("Customer:"), cboCustomer, imgAddCustomer, spPriceType, spWholeExRate);

            cboSales.MinWidth = 120;
            cboDeliveryWay.MinWidth = 100;
            cboDeliveryStatus.MinWidth = 100;
            // The three time boxes are grouped so they stay together right after the date picker.
            AddRow(null, spTime, cboHour, cboMinute, cboSecond);
            AddRow(spMain, new StackPanel(), NewLabel("Salesperson:"), cboSales, NewLabel("Delivery method:"), cboDeliveryWay,
                NewLabel("Delivery status:"), cboDeliveryStatus, NewLabel("Date:"), dateVoucher, spTime);

            // The custom fields get no captions, only size and spacing.
            foreach (TextBox txt in new TextBox[] { txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5 })
            {
                txt.MinWidth = 100;
                txt.Margin = new Thickness(2, 0, 2, 0);
            }
            AddRow(spMain, spCustomeFields, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);

            cboCustomerAddr.MinWidth = 250;
            cboCustomerAddr.IsEditable = true;
            cboCustomerContact.MinWidth = 120;
            cboCustomerContact.IsEditable = true;
            txtCustomerTel.MinWidth = 100;
            txtCustomerFax.MinWidth = 100;
            AddRow(spMain, new StackPanel(), NewLabel("Address:"), cboCustomerAddr, NewLabel("Contact:"), cboCustomerContact,
                NewLabel("Tel:"), txtCustomerTel, NewLabel("Fax:"), txtCustomerFax);

            txtCustomerPONo.MinWidth = 100;
            cboPaymentTerms.MinWidth = 100;
            // Editable, so a payment term that is not in the list can be typed.
            cboPaymentTerms.IsEditable = true;
            cboRoute.MinWidth = 100;
            AddRow(spMain, new StackPanel(), NewLabel("Customer PO No.:"), txtCustomerPONo, NewLabel("Payment terms:"), cboPaymentTerms,
                NewLabel("Route:"), cboRoute, NewLabel("Delivery date:"), dateDelivery);

            txtKeywords.MinWidth = 150;
            btnSelectGoods.Content = "Select Goods";
            chkSynWarehouse.Content = "Same warehouse";
            chkSynQTY.Content = "Same qty";
            chkSynDiscountRate.Content = "Same discount rate";
            chkSynBatchNo.Content = "Same batch No.";
            chkShowInventory.Content = "Show inventory";
            // Centres each box against the taller keyword box and button, and spaces them 5 apart.
            foreach (CheckBox chk in new CheckBox[] { chkSynWarehouse, chkSynQTY, chkSynDiscountRate, chkSynBatchNo, chkShowInventory })
            {
                chk.VerticalAlignment = VerticalAlignment.Center;
                chk.Margin = new Thickness(5, 0, 0, 0);
            }
            AddRow(spMain, new StackPanel(), txtKeywords, btnSelectGoods, chkSynWarehouse, chkSynQTY, chkSynDiscountRate, chkSynBatchNo,
                chkShowInventory, cboIsTaxInclusive);

            // goods grid with the quick-search popup below its name cells
            grd.AutoGenerateColumns = false;
            // No blank new-item row appears. Rows are added through the code behind the add icon
            // in column 0.
            grd.CanUserAddRows = false;
            // The Delete key does not remove rows. The remove icon in column 0 is wired for that.
            grd.CanUserDeleteRows = false;
            grd.MinHeight = 200;
            mnuitemCopyCell.Header = "Copy";
            mnuitemClearList.Header = "Clear list";
            menu.Items.Add(mnuitemCopyCell);
            menu.Items.Add(mnuitemClearList);
            grd.ContextMenu = menu;
            // Runs before the grid is placed. Columns are appended, so their index follows the
            // order of calls in BuildGridColumns.
            BuildGridColumns();
            spMain.Children.Add(grd);

            imgPrevPage.Source = Icon("prev");
            imgPrevPage.Width = 16;
            imgPrevPage.Height = 16;
            imgNextPage.Source = Icon("next");
            imgNextPage.Width = 16;
            imgNextPage.Height = 16;
            btnHidePopup.Content = "X";
            // Caps the result list at 300, so long searches scroll inside the popup.
            lsvSearchGoods.MaxHeight = 300;
            // the search list's columns in GridClass's order (3 model, 4 spec)
            GridView gvSearchGoods = new GridView();
            // This picture's Tag is bound to goods_id_and_pic_tag instead of SN, so its click
            // handler gets that value. No icon is passed, so the Source binding on the next line
            // supplies the image.
            FrameworkElementFactory imgPic = NewCellImage(imgPic_MouseLeftButtonDown, "goods_id_and_pic_tag");
            imgPic.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("small_pic"));
            gvSearchGoods.Columns.Add(new GridViewColumn() { Header = "", CellTemplate = new DataTemplate() { VisualTree = imgPic } });
            // Each pair is a header and a binding path. DisplayMemberBinding makes these cells
            // read-only text.
            foreach (string[] col in new string[][] { new[] { "Code", "goods_code" }, new[] { "Name", "goods_name" }, new[] { "Model", "model" }, new[] { "Spec", "spec" } })
            {
                gvSearchGoods.Columns.Add(new GridViewColumn() { Header = col[0], DisplayMemberBinding = new System.Windows.Data.Binding(col[1]) });
            }
            lsvSearchGoods.View = gvSearchGoods;
            spResult.Children.Add(lsvSearchGoods);
            // Footer reads, for example, total records, a gap, current page, "/", total pages,
            // previous and next arrows, and the close button.
            AddRow(spResult, new StackPanel(), txtTotalRecords, NewLabel(" "), txtCurPage, NewLabel("/"), txtTotalPage, imgPrevPage, imgNextPage, btnHidePopup);
            border.BorderThickness = new Thickness(1);
            // A white background with a gray edge separates the popup from the grid behind it.
            border.BorderBrush = System.Windows.Media.Brushes.Gray;
            border.Background = System.Windows.Media.Brushes.White;
            border.Child = spResult;
            popSearchGoods.Child = border;
            // Placement Bottom shows the result list below its placement target rather than over
            // it.
            popSearchGoods.StaysOpen = true;
            popSearchGoods.Placement = PlacementMode.Bottom;
            // The Popup takes no room in spMain. Its child is shown in a separate popup window
            // when opened.
            spMain.Children.Add(popSearchGoods);

            txtDesc.MinWidth = 400;
            txtDesc.TextWrapping = TextWrapping.Wrap;
            txtDesc.AcceptsReturn = true;
            AddRow(spMain, new StackPanel(), NewLabel("Description:"), txtDesc);
        }

        /// <summary>
        /// Creates a template element of type with the given name. When strBindingPath is set,
        /// dpBinding is bound to that row property with PropertyChanged, so the row gets each
        /// change at once rather than on lost focus. Tag is always bound to the row's SN, so shared
        /// handlers can find the row.
        /// </summary>
        private static FrameworkElementFactory NewCellFactory(System.Type type, string strName, string strBindingPath, DependencyProperty dpBinding)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(type, strName);
            // Null leaves the value unbound, as for the Off column, whose text lives only in the
            // cell.
            if (strBindingPath != null)
            {
                factory.SetBinding(dpBinding, new System.Windows.Data.Binding(strBindingPath) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            }
            factory.SetBinding(FrameworkElement.TagProperty, new System.Windows.Data.Binding("SN"));
            return factory;
        }

        /// <summary>
        /// Text cell with a minimum width of 60, where each null handler leaves that event unwired.
        /// A later SetValue on the result overrides the width, as the goods name column does.
        /// </summary>
        private static FrameworkElementFactory NewCellTextBox(string strName, string strBindingPath, TextChangedEventHandler textChanged,
            RoutedEventHandler gotFocus, RoutedEventHandler lostFocus, System.Windows.Input.KeyEventHandler keyDown)
        {
            FrameworkElementFactory factory = NewCellFactory(typeof(TextBox), strName, strBindingPath, TextBox.TextProperty);
            factory.SetValue(FrameworkElement.MinWidthProperty, 60d);
            // TextChanged is registered on TextBoxBase, the class that defines this routed event.
            if (textChanged != null) factory.AddHandler(TextBoxBase.TextChangedEvent, textChanged);
            if (gotFocus != null) factory.AddHandler(UIElement.GotFocusEvent, gotFocus);
            if (lostFocus != null) factory.AddHandler(UIElement.LostFocusEvent, lostFocus);
            if (keyDown != null) factory.AddHandler(UIElement.KeyDownEvent, keyDown);
            return factory;
        }

        /// <summary>
        /// Builds a new BitmapImage on every call. "add" maps to Images/add.png among the
        /// application's pack resources.
        /// </summary>
        private static System.Windows.Media.ImageSource Icon(string strName)
        {
            return new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Images/" + strName + ".png"));
        }

        /// <summary>
        /// A 16 by 16 clickable picture with a hand cursor. Tag defaults to the row's SN, and
        /// strIcon is optional so the caller can bind Source instead.
        /// </summary>
        private static FrameworkElementFactory NewCellImage(System.Windows.Input.MouseButtonEventHandler mouseDown, string strTagPath = "SN", string strIcon = null)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Image));
            if (strIcon != null) factory.SetValue(Image.SourceProperty, Icon(strIcon));
            factory.SetValue(FrameworkElement.WidthProperty, 16d);
            factory.SetValue(FrameworkElement.HeightProperty, 16d);
            factory.SetValue(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand);
            factory.SetBinding(FrameworkElement.TagProperty, new System.Windows.Data.Binding(strTagPath));
            factory.AddHandler(UIElement.MouseLeftButtonDownEvent, mouseDown);
            return factory;
        }

        /// <summary>
        /// Lines up the given cell elements horizontally, in argument order, inside one template
        /// cell.
        /// </summary>
        private static FrameworkElementFactory NewCellPanel(params FrameworkElementFactory[] children)
        {
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (FrameworkElementFactory child in children)
            {
                factory.AppendChild(child);
            }
            return factory;
        }

        /// <summary>
        /// Appends, so the new column's index is the number of columns added before it.
        /// </summary>
        private void AddTemplateColumn(string strHeader, FrameworkElementFactory factory)
        {
            DataGridTemplateColumn column = new DataGridTemplateColumn();
            column.Header = strHeader;
            column.CellTemplate = new DataTemplate() { VisualTree = factory };
            grd.Columns.Add(column);
        }

        /// <summary>
        /// Read-only text column. The value shown comes from the row property at strBindingPath.
        /// </summary>
        private void AddTextColumn(string strHeader, string strBindingPath)
        {
            grd.Columns.Add(new DataGridTextColumn() { Header = strHeader, Binding = new System.Windows.Data.Binding(strBindingPath), IsReadOnly = true });
        }

        /// <summary>
        /// The grid columns in the order of the INDEX_* constants (Invoice.xaml.cs): the code
        /// shows and hides them by those positions. 17 is the warehouse and 18 the remark.
        /// </summary>
        private void BuildGridColumns()
        {
            // Remove and add icons share one cell. Both carry the row's SN in Tag.
            AddTemplateColumn("", NewCellPanel(NewCellImage(imgRemove_MouseLeftButtonDown, "SN", "remove"), NewCellImage(imgAdd_MouseLeftButtonDown, "SN", "add")));   // 0
            AddTextColumn("No.", "RowNo");                                                                                   // 1
            AddTextColumn("Code", "GoodsCode");                                                                              // 2
            // No KeyDown handler is given. PreviewKeyDown is added instead, because it runs before
            // the TextBox's own key handling, so keys the TextBox consumes, such as arrows, still
            // reach txtGoodsName_PreviewKeyDown.
            FrameworkElementFactory txtGoodsName = NewCellTextBox("txtGoodsName", "GoodsName", txtGoodsName_TextChanged, txtGoodsName_GotFocus, txtGoodsName_LostFocus, null);
            txtGoodsName.AddHandler(UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(txtGoodsName_PreviewKeyDown));
            // Set after NewCellTextBox, so it replaces the default 60 with 150.
            txtGoodsName.SetValue(FrameworkElement.MinWidthProperty, 150d);
            AddTemplateColumn("Name", txtGoodsName);                                                                         // 3
            AddTextColumn("Model", "Model");                                                                                 // 4
            AddTextColumn("Spec", "Spec");                                                                                   // 5
            // The quantity box and the unit switch icon share one cell. The icon's Tag is the
            // row's SN.
            AddTemplateColumn("Qty", NewCellPanel(NewCellTextBox("txtQty", "QTY", txtQty_TextChanged, txtQty_GotFocus, txtQty_LostFocus, txtQty_KeyDown),
                NewCellImage(imgSwitchUnit_MouseLeftButtonDown, "SN", "switch")));                                                           // 6
            AddTextColumn("Order qty", "OrderQTY");                                                                          // 7
            AddTextColumn("Shipped qty", "ShippedQTY");                                                                      // 8
            AddTextColumn("Not shipped qty", "UnShippedQTY");                                                                // 9
            // PreviewTextInput on the price box runs before the typed text is inserted. The
            // price-history icon next to it is tagged with GoodsCode instead of SN.
            FrameworkElementFactory txtDisplayedPrice = NewCellTextBox("txtDisplayedPrice", "DisplayedPrice", txtDisplayedPrice_TextChanged, txtDisplayedPrice_GotFocus, txtDisplayedPrice_LostFocus, txtDisplayedPrice_KeyDown);
            txtDisplayedPrice.AddHandler(UIElement.PreviewTextInputEvent, new System.Windows.Input.TextCompositionEventHandler(txtPrice_PreviewTextInput));
            AddTemplateColumn("Unit Price", NewCellPanel(txtDisplayedPrice, NewCellImage(imgViewPriceHistory_MouseLeftButtonDown, "GoodsCode", "price")));  // 10
            // Has no binding path, and reuses the discount rate's focus and key handlers while
            // keeping its own TextChanged. Those shared handlers get either box as sender.
            AddTemplateColumn("Off", NewCellTextBox("txtOff", null, txtOff_TextChanged, txtDiscountRate_GotFocus, txtDiscountRate_LostFocus, txtDiscountRate_KeyDown));  // 11
            AddTemplateColumn("Discount Rate", NewCellTextBox("txtDiscountRate", "DiscountRate", txtDiscountRate_TextChanged, txtDiscountRate_GotFocus, txtDiscountRate_LostFocus, txtDiscountRate_KeyDown));  // 12
            AddTemplateColumn("Disc. Price", NewCellTextBox("txtDisplayedDiscPrice", "DisplayedDiscPrice", txtDisplayedDiscPrice_TextChanged, txtDisplayedDiscPrice_GotFocus, txtDisplayedDiscPrice_LostFocus, txtDisplayedDiscPrice_KeyDown));  // 13
            AddTemplateColumn("Amount", NewCellTextBox("txtDisplayedAmount", "DisplayedAmount", txtDisplayedAmount_TextChanged, txtDisplayedAmount_GotFocus, txtDisplayedAmount_LostFocus, txtDisplayedAmount_KeyDown));  // 14
            // Uses txtTaxRate_KeyDown, the same key handler as the form-level tax rate box.
            AddTemplateColumn("Tax Rate", NewCellTextBox("txtItemTaxRate", "TaxRate", txtItemTaxRate_TextChanged, txtItemTaxRate_GotFocus, txtItemTaxRate_LostFocus, txtTaxRate_KeyDown));  // 15
            AddTextColumn("Tax", "Tax");                                                                                     // 16
            // SelectedValue is bound two-way with PropertyChanged to the row's WarehouseID.
            FrameworkElementFactory cboWarehouseGrd = NewCellFactory(typeof(ComboBox), "cboWarehouseGrd", "WarehouseID", System.Windows.Controls.Primitives.Selector.SelectedValueProperty);
            // A dynamic resource reference. Replacing WarehouseList updates every row's list, and
            // if no such resource is found the list stays empty.
            cboWarehouseGrd.SetResourceReference(ItemsControl.ItemsSourceProperty, "WarehouseList");
            // Items are matched by their WarehouseID, so the row's WarehouseID selects the item
            // with the same id.
            cboWarehouseGrd.SetValue(System.Windows.Controls.Primitives.Selector.SelectedValuePathProperty, "WarehouseID");
            cboWarehouseGrd.SetValue(ItemsControl.DisplayMemberPathProperty, "WarehouseName");
            cboWarehouseGrd.SetValue(FrameworkElement.MinWidthProperty, 100d);
            cboWarehouseGrd.AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new SelectionChangedEventHandler(cboWarehouseGrd_SelectionChanged));
            cboWarehouseGrd.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(cboWarehouseGrd_GotFocus));
            cboWarehouseGrd.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(cboWarehouseGrd_LostFocus));
            AddTemplateColumn("Warehouse", cboWarehouseGrd);                                                                 // 17
            // Only GotFocus is handled. The typed text reaches the row through the PropertyChanged
            // binding alone.
            AddTemplateColumn("Remark", NewCellTextBox("txtRemark", "Remark", null, txtRemark_GotFocus, null, null));      // 18
            AddTextColumn("Inventory", "Inventory");                                                                         // 19
            // The "..." button carries the row's SN in Tag for btnSelectBatchNo_Click.
            FrameworkElementFactory btnSelectBatchNo = new FrameworkElementFactory(typeof(Button));
            btnSelectBatchNo.SetValue(ContentControl.ContentProperty, "...");
            btnSelectBatchNo.SetBinding(FrameworkElement.TagProperty, new System.Windows.Data.Binding("SN"));
            btnSelectBatchNo.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(btnSelectBatchNo_Click));
            // The batch number box has text, lost focus and key handlers but no got focus handler.
            // It shares a cell with the "..." button.
            AddTemplateColumn("Batch No.", NewCellPanel(NewCellTextBox("txtBatchNo", "BatchNo", txtBatchNo_TextChanged, null, txtBatchNo_LostFocus, txtBatchNo_KeyDown), btnSelectBatchNo));  // 20
            // SelectedDate is bound to the row's ExpirationDate and updates the row as soon as a
            // date is picked.
            FrameworkElementFactory dateExpiration = NewCellFactory(typeof(DatePicker), "dateExpiration", "ExpirationDate", DatePicker.SelectedDateProperty);
            dateExpiration.AddHandler(DatePicker.SelectedDateChangedEvent, new System.EventHandler<SelectionChangedEventArgs>(dateExpiration_SelectedDateChanged));
            AddTemplateColumn("Expiration date", dateExpiration);                                                            // 21
            AddTextColumn("Batch inventory", "BatchNoInventory");                                                            // 22
            // Columns 23 to 27 show the five UDF properties as read-only text.
            AddTextColumn("UDF1", "UDF1");                                                                                   // 23
            AddTextColumn("UDF2", "UDF2");                                                                                   // 24
            AddTextColumn("UDF3", "UDF3");                                                                                   // 25
            AddTextColumn("UDF4", "UDF4");                                                                                   // 26
            AddTextColumn("UDF5", "UDF5");                                                                                   // 27
            AddTextColumn("Barcode", "Barcode");                                                                             // 28
            AddTextColumn("SO No.", "SONo");                                                                                 // 29
        }
    }
}
