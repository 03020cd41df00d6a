using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The [field] tokens of the print and export templates, each answered by the first source
    /// handed in that holds a value for it (ExcelHelper.ReplaceFields).
    /// </summary>
    public class PrintTests
    {
        private static string ReplaceFields(string strText, params object[] sources)
        {
            MethodInfo oMethod = typeof(ExcelHelper).GetMethod("ReplaceFields", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)oMethod.Invoke(null, new object[] { strText, 0, sources });
        }

        [Fact]
        public void SourceWithoutValueLetsTheNextSourceAnswer()
        {
            Dictionary<string, string> dicCurrency = new Dictionary<string, string> { { "currency_code", "EUR" } };
            Assert.Equal("EUR", ReplaceFields("[currency_code]", new Dictionary<string, string> { { "currency_code", null } }, dicCurrency));

            // PrintPayment hands in the payment before the currency; the payment's currency code is
            // left empty by the receipt and payment screens.
            Assert.Equal("EUR", ReplaceFields("[currency_code]", new PaymentClass(), dicCurrency));

            DataTable dt = new DataTable();
            dt.Columns.Add("currency_code");
            dt.Rows.Add(DBNull.Value);
            Assert.Equal("EUR", ReplaceFields("[currency_code]", dt.Rows[0], dicCurrency));
        }
    }
}
