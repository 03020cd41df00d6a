/*
 * Builds the permission object for one user from the database and answers a few access checks on
 * it. LoadUser reads the user row, then the role row named by its role_id when there is one, and
 * copies each permission column into an int property through Flag, so an absent column or
 * non-numeric value gives 0. The admin flag is read from the user row only, while every other flag
 * comes from the role row when that row exists. IsRoleUsing lets role deletion look for users of
 * the role first. Both database methods use the shared MysqlClass.Connection and report errors in
 * a message box instead of throwing.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// The logged-in user (gVar.gUser): id, name, is_admin and the permission flags (1 = allowed).
    /// The flags come from the user's role (role.role_id = user.role_id); a user row without a
    /// role gives its own flag columns. A flag whose column does not exist stays 0.
    /// </summary>
    public class UserClass
    {
        /// <summary>
        /// Parsed from the user_id column with int.Parse, so a non-integer id ends LoadUser in its
        /// catch.
        /// </summary>
        public int UserID { get; set; }
        public string Fullname { get; set; }
        /// <summary>
        /// Taken from the user row's is_admin column, never from the role, so assigning a role
        /// cannot make a user admin. CanViewCost and CanEditCustomer treat 1 here as allowing what
        /// they check.
        /// </summary>
        public int IsAdmin { get; set; }
        /// <summary>
        /// Each flag is 1 to allow. Flag passes any other integer through unchanged, so a stored 2
        /// stays 2, and a check written as == 1, like the two methods below, reads it as not
        /// allowed.
        /// </summary>
        public int AllowBelowLimitPriceSales { get; set; }
        public int BatchNoListExport { get; set; }
        public int CanRecalculateCost { get; set; }
        public int CurrencyAdd { get; set; }
        public int CurrencyDelete { get; set; }
        public int CurrencyEdit { get; set; }
        public int CustomerAdd { get; set; }
        public int CustomerDelete { get; set; }
        public int CustomerDueExport { get; set; }
        public int CustomerEdit { get; set; }
        public int CustomerExport { get; set; }
        public int CustomerStatementExport { get; set; }
        public int CustomerStatementView { get; set; }
        public int DeliveryMethodsAdd { get; set; }
        public int DeliveryMethodsDelete { get; set; }
        public int DeliveryMethodsEdit { get; set; }
        public int DeliveryStatusAdd { get; set; }
        public int DeliveryStatusDelete { get; set; }
        public int DeliveryStatusEdit { get; set; }
        public int EPDelete { get; set; }
        public int EPEdit { get; set; }
        public int EPView { get; set; }
        public int EditExRate { get; set; }
        public int EditOtherVoucher { get; set; }
        public int EditSalesPrices { get; set; }
        public int EmployeeAdd { get; set; }
        public int EmployeeDelete { get; set; }
        public int EmployeeEdit { get; set; }
        /// <summary>
        /// The six Enabled*Management flags read the columns enabled_base_data_m, enabled_fund_m,
        /// enabled_inventory_m, enabled_purchase_m, enabled_sales_m and enabled_settings_m.
        /// </summary>
        public int EnabledBaseDataManagement { get; set; }
        public int EnabledFundManagement { get; set; }
        public int EnabledInventoryManagement { get; set; }
        public int EnabledPurchaseManagement { get; set; }
        public int EnabledSalesManagement { get; set; }
        public int EnabledSettingsManagement { get; set; }
        public int ExpenseAdd { get; set; }
        public int ExpenseCategoryAdd { get; set; }
        public int ExpenseCategoryDelete { get; set; }
        public int ExpenseCategoryEdit { get; set; }
        public int ExpenseDelete { get; set; }
        public int ExpenseEdit { get; set; }
        public int GoodsAdd { get; set; }
        public int GoodsDelete { get; set; }
        public int GoodsEdit { get; set; }
        public int GoodsExport { get; set; }
        public int GoodsImport { get; set; }
        public int IncomeAdd { get; set; }
        public int IncomeCategoryAdd { get; set; }
        public int IncomeCategoryDelete { get; set; }
        public int IncomeCategoryEdit { get; set; }
        public int IncomeDelete { get; set; }
        public int IncomeEdit { get; set; }
        public int InventoryReportExport { get; set; }
        public int InventoryReportView { get; set; }
        public int ItemReturnAdd { get; set; }
        public int ItemReturnDelete { get; set; }
        public int ItemReturnEdit { get; set; }
        public int ItemReturnPrint { get; set; }
        public int ItemRqAdd { get; set; }
        public int ItemRqDelete { get; set; }
        public int ItemRqEdit { get; set; }
        public int ItemRqPrint { get; set; }
        public int ItemTransferAdd { get; set; }
        public int ItemTransferDelete { get; set; }
        public int ItemTransferEdit { get; set; }
        public int ItemTransferPrint { get; set; }
        public int MakePaymentAdd { get; set; }
        public int MakePaymentDelete { get; set; }
        public int MakePaymentEdit { get; set; }
        public int MakePaymentPrint { get; set; }
        public int MakePaymentView { get; set; }
        public int PaymentModeAdd { get; set; }
        public int PaymentModeDelete { get; set; }
        public int PaymentModeEdit { get; set; }
        public int PaymentTermsAdd { get; set; }
        public int PaymentTermsDelete { get; set; }
        public int PaymentTermsEdit { get; set; }
        public int PiAdd { get; set; }
        public int PiDelete { get; set; }
        public int PiEdit { get; set; }
        public int PiPrint { get; set; }
        public int PoAdd { get; set; }
        public int PoDelete { get; set; }
        public int PoEdit { get; set; }
        public int PrintTemplateEdit { get; set; }
        public int PurchaseAdviserEdit { get; set; }
        public int PurchaseDetailsExport { get; set; }
        public int ReceivePaymentAdd { get; set; }
        public int ReceivePaymentDelete { get; set; }
        public int ReceivePaymentEdit { get; set; }
        public int ReceivePaymentPrint { get; set; }
        public int ReceivePaymentView { get; set; }
        public int RouteAdd { get; set; }
        public int RouteDelete { get; set; }
        public int RouteEdit { get; set; }
        public int RunningAccountExport { get; set; }
        public int SalesDetailsExport { get; set; }
        public int SalesDetailsView { get; set; }
        public int SalesPerformanceExport { get; set; }
        public int SalesQtyExport { get; set; }
        public int SbAdd { get; set; }
        public int SbDelete { get; set; }
        public int SbEdit { get; set; }
        public int SbPrint { get; set; }
        public int SbViewSummary { get; set; }
        public int SoAdd { get; set; }
        public int SoDelete { get; set; }
        public int SoEdit { get; set; }
        public int SoFollowUpExport { get; set; }
        public int SoListExport { get; set; }
        public int SoViewSummary { get; set; }
        public int SqAdd { get; set; }
        public int SqDelete { get; set; }
        public int SqEdit { get; set; }
        public int SqListExport { get; set; }
        public int SqPrint { get; set; }
        public int SqViewSummary { get; set; }
        public int StockCountAdd { get; set; }
        public int StockCountDelete { get; set; }
        public int StockCountEdit { get; set; }
        public int StockCountExport { get; set; }
        public int StockInOutSummaryReportExport { get; set; }
        public int SupplierAdd { get; set; }
        public int SupplierDelete { get; set; }
        public int SupplierDueExport { get; set; }
        public int SupplierEdit { get; set; }
        public int SupplierImport { get; set; }
        public int SupplierStatementExport { get; set; }
        public int SupplierStatementView { get; set; }
        public int UnitAdd { get; set; }
        public int UnitDelete { get; set; }
        public int UnitEdit { get; set; }
        public int UserAdd { get; set; }
        public int UserDelete { get; set; }
        public int UserEdit { get; set; }
        public int ViewCost { get; set; }
        /// <summary>
        /// The property name and its column voucher_start_letters_edit are spelled differently, so
        /// a text search for one will not find the other.
        /// </summary>
        public int VoucherStartLettlersEdit { get; set; }
        public int WarehouseAdd { get; set; }
        public int WarehouseDelete { get; set; }
        public int WarehouseEdit { get; set; }

        /// <summary>
        /// Admin overrides the flag. With IsAdmin 1 and ViewCost 0 the result is true. With IsAdmin
        /// 0 and ViewCost 1 it is true. With both 0, or with IsAdmin 0 and ViewCost 2, it is false,
        /// because only the value 1 counts.
        /// </summary>
        public bool CanViewCost()
        {
            return IsAdmin == 1 || ViewCost == 1;
        }

        /// <summary>
        /// Same rule as CanViewCost with CustomerEdit in place of ViewCost. The other flags have no
        /// such method in this class, so reading them alone ignores IsAdmin.
        /// </summary>
        public bool CanEditCustomer()
        {
            return IsAdmin == 1 || CustomerEdit == 1;
        }

        /// <summary>
        /// Reads the user and the flags of the user's role; null when the user does not exist.
        /// </summary>
        public static UserClass LoadUser(string strUserID)
        {
            // Stays null until both queries have run and the object is created at the assignment
            // below.
            UserClass oUser = null;
            try
            {
                DataTable dtUser = new DataTable();
                // Parameterized on user_id and run on the shared MysqlClass.Connection.
                // DataAdapter.Fill opens that connection itself if it is closed and closes it
                // again afterwards.
                MySqlCommand cmd = new MySqlCommand("select * from user where user_id=@user_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@user_id", strUserID);
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd)) { adapter.Fill(dtUser); }
                // A missing user returns null straight out of the try, with no message. If several
                // rows match, only the first is used.
                if (dtUser.Rows.Count <= 0) return null;
                DataRow drUser = dtUser.Rows[0];
                // Defaults to the user row, so its own flag columns are read when no role applies.
                DataRow drFlags = drUser;
                // Both tests are needed. The Columns test keeps a user table without a role_id
                // column working, since indexing an unknown column throws. The DBNull test skips
                // the role lookup for a user with no role.
                if (dtUser.Columns.Contains("role_id") && !(drUser["role_id"] is DBNull))
                {
                    DataTable dtRole = new DataTable();
                    cmd = new MySqlCommand("select * from role where role_id=@role_id", MysqlClass.Connection);
                    // Passes the raw column value, so the role is matched with the type the user
                    // row holds.
                    cmd.Parameters.AddWithValue("@role_id", drUser["role_id"]);
                    using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd)) { adapter.Fill(dtRole); }
                    // A role_id that points at no role row leaves drFlags on the user row, so the
                    // user's own columns apply instead of all zeros.
                    if (dtRole.Rows.Count > 0) drFlags = dtRole.Rows[0];
                }

                // Created only after both reads succeed, so a failed query leaves oUser null for
                // the return below.
                oUser = new UserClass();
                // int.Parse throws on an empty or non-integer user_id, and the catch below reports
                // it.
                oUser.UserID = int.Parse(drUser["user_id"].ToString());
                // A NULL fullname becomes an empty string, since DBNull.ToString returns empty.
                oUser.Fullname = drUser["fullname"].ToString();
                // Read from drUser rather than drFlags. It is the only flag that ignores the role.
                oUser.IsAdmin = Flag(drUser, "is_admin");
                oUser.AllowBelowLimitPriceSales = Flag(drFlags, "allow_below_limit_price_sales");
                oUser.BatchNoListExport = Flag(drFlags, "batch_no_list_export");
                oUser.CanRecalculateCost = Flag(drFlags, "can_recalculate_cost");
                oUser.CurrencyAdd = Flag(drFlags, "currency_add");
                oUser.CurrencyDelete = Flag(drFlags, "currency_delete");
                oUser.CurrencyEdit = Flag(drFlags, "currency_edit");
                oUser.CustomerAdd = Flag(drFlags, "customer_add");
                oUser.CustomerDelete = Flag(drFlags, "customer_delete");
                oUser.CustomerDueExport = Flag(drFlags, "customer_due_export");
                oUser.CustomerEdit = Flag(drFlags, "customer_edit");
                oUser.CustomerExport = Flag(drFlags, "customer_export");
                oUser.CustomerStatementExport = Flag(drFlags, "customer_statement_export");
                oUser.CustomerStatementView = Flag(drFlags, "customer_statement_view");
                oUser.DeliveryMethodsAdd = Flag(drFlags, "delivery_methods_add");
                oUser.DeliveryMethodsDelete = Flag(drFlags, "delivery_methods_delete");
                oUser.DeliveryMethodsEdit = Flag(drFlags, "delivery_methods_edit");
                oUser.DeliveryStatusAdd = Flag(drFlags, "delivery_status_add");
                oUser.DeliveryStatusDelete = Flag(drFlags, "delivery_status_delete");
                oUser.DeliveryStatusEdit = Flag(drFlags, "delivery_status_edit");
                oUser.EPDelete = Flag(drFlags, "ep_delete");
                oUser.EPEdit = Flag(drFlags, "ep_edit");
                oUser.EPView = Flag(drFlags, "ep_view");
                oUser.EditExRate = Flag(drFlags, "edit_ex_rate");
                oUser.EditOtherVoucher = Flag(drFlags, "edit_other_voucher");
                oUser.EditSalesPrices = Flag(drFlags, "edit_sales_prices");
                oUser.EmployeeAdd = Flag(drFlags, "employee_add");
                oUser.EmployeeDelete = Flag(drFlags, "employee_delete");
                oUser.EmployeeEdit = Flag(drFlags, "employee_edit");
                oUser.EnabledBaseDataManagement = Flag(drFlags, "enabled_base_data_m");
                oUser.EnabledFundManagement = Flag(drFlags, "enabled_fund_m");
                oUser.EnabledInventoryManagement = Flag(drFlags, "enabled_inventory_m");
                oUser.EnabledPurchaseManagement = Flag(drFlags, "enabled_purchase_m");
                oUser.EnabledSalesManagement = Flag(drFlags, "enabled_sales_m");
                oUser.EnabledSettingsManagement = Flag(drFlags, "enabled_settings_m");
                oUser.ExpenseAdd = Flag(drFlags, "expense_add");
                oUser.ExpenseCategoryAdd = Flag(drFlags, "expense_category_add");
                oUser.ExpenseCategoryDelete = Flag(drFlags, "expense_category_delete");
                oUser.ExpenseCategoryEdit = Flag(drFlags, "expense_category_edit");
                oUser.ExpenseDelete = Flag(drFlags, "expense_delete");
                oUser.ExpenseEdit = Flag(drFlags, "expense_edit");
                oUser.GoodsAdd = Flag(drFlags, "goods_add");
                oUser.GoodsDelete = Flag(drFlags, "goods_delete");
                oUser.GoodsEdit = Flag(drFlags, "goods_edit");
                oUser.GoodsExport = Flag(drFlags, "goods_export");
                oUser.GoodsImport = Flag(drFlags, "goods_import");
                oUser.IncomeAdd = Flag(drFlags, "income_add");
                oUser.IncomeCategoryAdd = Flag(drFlags, "income_category_add");
                oUser.IncomeCategoryDelete = Flag(drFlags, "income_category_delete");
                oUser.IncomeCategoryEdit = Flag(drFlags, "income_category_edit");
                oUser.IncomeDelete = Flag(drFlags, "income_delete");
                oUser.IncomeEdit = Flag(drFlags, "income_edit");
                // Column names from here on do not always match the property names.
                // InventoryReport* read stock_statistics_*, ItemReturn* read internal_stockin_*,
                // ItemRq* read internal_stockout_*, and ItemTransfer* read stock_transfer_*.
                oUser.InventoryReportExport = Flag(drFlags, "stock_statistics_export");
                oUser.InventoryReportView = Flag(drFlags, "stock_statistics_view");
                oUser.ItemReturnAdd = Flag(drFlags, "internal_stockin_add");
                oUser.ItemReturnDelete = Flag(drFlags, "internal_stockin_delete");
                oUser.ItemReturnEdit = Flag(drFlags, "internal_stockin_edit");
                oUser.ItemReturnPrint = Flag(drFlags, "internal_stockin_print");
                oUser.ItemRqAdd = Flag(drFlags, "internal_stockout_add");
                oUser.ItemRqDelete = Flag(drFlags, "internal_stockout_delete");
                oUser.ItemRqEdit = Flag(drFlags, "internal_stockout_edit");
                oUser.ItemRqPrint = Flag(drFlags, "internal_stockout_print");
                oUser.ItemTransferAdd = Flag(drFlags, "stock_transfer_add");
                oUser.ItemTransferDelete = Flag(drFlags, "stock_transfer_delete");
                oUser.ItemTransferEdit = Flag(drFlags, "stock_transfer_edit");
                oUser.ItemTransferPrint = Flag(drFlags, "stock_transfer_print");
                // MakePayment* read payment_*, PaymentMode* read sa_*, and ReceivePayment* further
                // down read receipt_*.
                oUser.MakePaymentAdd = Flag(drFlags, "payment_add");
                oUser.MakePaymentDelete = Flag(drFlags, "payment_delete");
                oUser.MakePaymentEdit = Flag(drFlags, "payment_edit");
                oUser.MakePaymentPrint = Flag(drFlags, "payment_print");
                oUser.MakePaymentView = Flag(drFlags, "payment_view");
                oUser.PaymentModeAdd = Flag(drFlags, "sa_add");
                oUser.PaymentModeDelete = Flag(drFlags, "sa_delete");
                oUser.PaymentModeEdit = Flag(drFlags, "sa_edit");
                oUser.PaymentTermsAdd = Flag(drFlags, "payment_terms_add");
                oUser.PaymentTermsDelete = Flag(drFlags, "payment_terms_delete");
                oUser.PaymentTermsEdit = Flag(drFlags, "payment_terms_edit");
                oUser.PiAdd = Flag(drFlags, "pi_add");
                oUser.PiDelete = Flag(drFlags, "pi_delete");
                oUser.PiEdit = Flag(drFlags, "pi_edit");
                oUser.PiPrint = Flag(drFlags, "pi_print");
                oUser.PoAdd = Flag(drFlags, "po_add");
                oUser.PoDelete = Flag(drFlags, "po_delete");
                oUser.PoEdit = Flag(drFlags, "po_edit");
                oUser.PrintTemplateEdit = Flag(drFlags, "print_template_edit");
                oUser.PurchaseAdviserEdit = Flag(drFlags, "purchase_adviser_edit");
                oUser.PurchaseDetailsExport = Flag(drFlags, "purchase_details_export");
                oUser.ReceivePaymentAdd = Flag(drFlags, "receipt_add");
                oUser.ReceivePaymentDelete = Flag(drFlags, "receipt_delete");
                oUser.ReceivePaymentEdit = Flag(drFlags, "receipt_edit");
                oUser.ReceivePaymentPrint = Flag(drFlags, "receipt_print");
                oUser.ReceivePaymentView = Flag(drFlags, "receipt_view");
                oUser.RouteAdd = Flag(drFlags, "route_add");
                oUser.RouteDelete = Flag(drFlags, "route_delete");
                oUser.RouteEdit = Flag(drFlags, "route_edit");
                oUser.RunningAccountExport = Flag(drFlags, "running_account_export");
                oUser.SalesDetailsExport = Flag(drFlags, "sales_details_export");
                oUser.SalesDetailsView = Flag(drFlags, "sales_details_view");
                oUser.SalesPerformanceExport = Flag(drFlags, "sales_performance_export");
                // SalesQtyExport reads the column sales_statistics_by_goods_export.
                oUser.SalesQtyExport = Flag(drFlags, "sales_statistics_by_goods_export");
                oUser.SbAdd = Flag(drFlags, "sb_add");
                oUser.SbDelete = Flag(drFlags, "sb_delete");
                oUser.SbEdit = Flag(drFlags, "sb_edit");
                oUser.SbPrint = Flag(drFlags, "sb_print");
                oUser.SbViewSummary = Flag(drFlags, "sb_summary_view");
                oUser.SoAdd = Flag(drFlags, "so_add");
                oUser.SoDelete = Flag(drFlags, "so_delete");
                oUser.SoEdit = Flag(drFlags, "so_edit");
                oUser.SoFollowUpExport = Flag(drFlags, "so_follow_up_export");
                oUser.SoListExport = Flag(drFlags, "so_list_export");
                oUser.SoViewSummary = Flag(drFlags, "so_summary_view");
                oUser.SqAdd = Flag(drFlags, "sq_add");
                oUser.SqDelete = Flag(drFlags, "sq_delete");
                oUser.SqEdit = Flag(drFlags, "sq_edit");
                oUser.SqListExport = Flag(drFlags, "sq_list_export");
                oUser.SqPrint = Flag(drFlags, "sq_print");
                oUser.SqViewSummary = Flag(drFlags, "sq_summary_view");
                oUser.StockCountAdd = Flag(drFlags, "stock_count_add");
                oUser.StockCountDelete = Flag(drFlags, "stock_count_delete");
                oUser.StockCountEdit = Flag(drFlags, "stock_count_edit");
                oUser.StockCountExport = Flag(drFlags, "stock_count_export");
                oUser.StockInOutSummaryReportExport = Flag(drFlags, "stock_in_out_summary_report_export");
                oUser.SupplierAdd = Flag(drFlags, "supplier_add");
                oUser.SupplierDelete = Flag(drFlags, "supplier_delete");
                oUser.SupplierDueExport = Flag(drFlags, "supplier_due_export");
                oUser.SupplierEdit = Flag(drFlags, "supplier_edit");
                oUser.SupplierImport = Flag(drFlags, "supplier_import");
                oUser.SupplierStatementExport = Flag(drFlags, "supplier_statement_export");
                oUser.SupplierStatementView = Flag(drFlags, "supplier_statement_view");
                oUser.UnitAdd = Flag(drFlags, "unit_add");
                oUser.UnitDelete = Flag(drFlags, "unit_delete");
                oUser.UnitEdit = Flag(drFlags, "unit_edit");
                oUser.UserAdd = Flag(drFlags, "user_add");
                oUser.UserDelete = Flag(drFlags, "user_delete");
                oUser.UserEdit = Flag(drFlags, "user_edit");
                oUser.ViewCost = Flag(drFlags, "view_cost");
                oUser.VoucherStartLettlersEdit = Flag(drFlags, "voucher_start_letters_edit");
                oUser.WarehouseAdd = Flag(drFlags, "warehouse_add");
                oUser.WarehouseDelete = Flag(drFlags, "warehouse_delete");
                oUser.WarehouseEdit = Flag(drFlags, "warehouse_edit");
            }
            catch (Exception ex)
            {
                // Errors are shown rather than thrown, so a caller sees only the return value.
                // When the failure happens before oUser is created, the caller cannot tell it from
                // a missing user.
                MessageBox.Show(ex.Message);
            }
            return oUser;
        }

        /// <summary>
        /// Turns one column of a row into an int flag. An absent column gives 0. DBNull gives 0
        /// because its text is empty. Text that is not an integer, such as "True", also gives 0.
        /// Any integer is returned as it is, so "1" gives 1 and "5" gives 5.
        /// </summary>
        private static int Flag(DataRow dr, string strColumn)
        {
            int intValue;
            // Checked first because indexing a DataRow by an unknown column name throws, which
            // would abort all of LoadUser.
            if (!dr.Table.Columns.Contains(strColumn)) return 0;
            return int.TryParse(dr[strColumn].ToString(), out intValue) ? intValue : 0;
        }

        /// <summary>
        /// True when a user has the role, and after an error, so the role is not deleted.
        /// </summary>
        public static bool IsRoleUsing(string strRoleID)
        {
            bool blnUsing = false;
            try
            {
                // Scoped to the current owner through gVar.gstrOwnerID, so users of other owners
                // with the same role_id do not count. limit 1 is enough because only existence
                // matters.
                MySqlCommand cmd = new MySqlCommand("select user_id from user where owner_id=@owner_id and role_id=@role_id limit 1", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@role_id", strRoleID);
                // ExecuteScalar returns null when no row comes back, so any returned user_id means
                // the role is in use. Unlike Fill, ExecuteScalar does not open the connection, so
                // MysqlClass.Connection must already be open.
                blnUsing = cmd.ExecuteScalar() != null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                blnUsing = true;
            }
            return blnUsing;
        }

        /// <summary>
        /// Fills the combo with the employees of the owner.
        /// </summary>
        public static void cboLoadEmployers(ComboBox cbo, bool blnAddVoidItem)
        {
            // Only forwards to EmployeeClass.cboLoadEmployee, passing blnAddVoidItem by name. What
            // the combo ends up holding depends wholly on that method.
            EmployeeClass.cboLoadEmployee(cbo, blnAddVoidItem: blnAddVoidItem);
        }
    }
}
