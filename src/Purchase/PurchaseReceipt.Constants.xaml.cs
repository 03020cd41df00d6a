using seltalor.MyClass;
using System.Windows.Controls;

namespace seltalor.Purchase
{
    /// <summary>
    /// Names the other pieces of PurchaseReceipt use for the shared gConst numbers.
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        private const int OPERATION_TYPE_ADD_NEW = gConst.OP_TYPE_ADD;
        private const int OPERATION_TYPE_MODIFY = gConst.OP_TYPE_EDIT;
        private const int OPERATION_TYPE_QUICK = gConst.OP_TYPE_ADD_FROM_ORDER; // receipt from a purchase order
        private const int MENU_PURCHASE_ADD_NEW = gConst.MSG_ID_PURCHASE_RECEIPT;
        private const int MENU_PURCHASE_RETURN_NEW = gConst.MSG_ID_PURCHASE_RETURN;
        private const int MSGID_PURCHASE = gConst.MSG_ID_PURCHASE_RECEIPT;
        private const string MODULE_ITEM_PAYMENT_MODE = gConst.INI_PAYMENT_MODE;
        private const int INDEX_PRINT = gConst.PRINT_TYPE_PRINT;
        private const int INDEX_PREVIEW = gConst.PRINT_TYPE_PREVIEW;
        private const int BOTTON_ACCESS_AVAILABLE = 1; // permission flag set on gVar.gUser
        private const int TAX_TRANSACTION_TYPE_FOR_PURCHASE = gConst.DOC_CATEGORY_PURCHASE;
    }
}
