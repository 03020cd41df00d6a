using MySql.Data.MySqlClient;
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    [Collection("database")]
    public class FinanceTests
    {
        private static void Exec(string strSQL)
        {
            using (MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ManualReceiptAndPaymentAreFromNoDocument()
        {
            // The columns PaymentReceipt and PaymentVoucher insert for a receipt or payment typed
            // in by hand; their SetEnable reads from_doc_type < 0 as "not from a document".
            try
            {
                Exec("insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,description,total_amount,payment_mode_id,created_by,account_period,currency_id,ex_rate)"
                    + " values(-99,1,1,'T-RP','2024-03-15 10:00:00','',50,1,1,'2024-03-01',1,1)");
                Exec("insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,description,total_amount,payment_mode_id,created_by,account_period,currency_id,ex_rate)"
                    + " values(-99,1,1,'T-PV','2024-03-15 10:00:00','',50,1,1,'2024-03-01',1,1)");
                Assert.Equal("-1", MysqlClass.GetOneValue("select from_doc_type from receipt where owner_id=-99").Result);
                Assert.Equal("-1", MysqlClass.GetOneValue("select from_doc_type from payment_bill where owner_id=-99").Result);
            }
            finally
            {
                Exec("delete from receipt where owner_id=-99");
                Exec("delete from payment_bill where owner_id=-99");
            }
        }
    }
}
