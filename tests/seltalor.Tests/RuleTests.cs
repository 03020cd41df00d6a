/*
 * Checks single rules of the MyClass helpers: matching a stock table's quantities onto goods rows
 * by id, Excel column letters, rounding, date parsing, the id lists and identifiers spliced into
 * SQL, and form posting over HTTP. CallPrivate reaches the private static helpers by reflection.
 * The HTTP test stands up a local HttpListener on a free port and checks what HttpHelper sends.
 */
using System;
using System.Data;
using System.Reflection;
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>Rules of the WPF-free MyClass code that the reports, imports and SQL rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Reflection wraps a thrown exception in TargetInvocationException; rethrowing the inner
        /// one lets Assert.Throws see the FormatException itself.
        /// </summary>
        private static string CallPrivate(Type oType, string strMethod, string strArg)
        {
            try
            {
                return (string)oType.GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { strArg });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void StockReportTakesEachGoodsQuantityFromItsOwnRow()
        {
            // StockInOutSummary: begin_qty starts '' and gets the opening quantity by goods_id, not by
            // row position; goods with no stock row keep '', rows of other goods are ignored.
            DataTable dtGoods = new DataTable();
            dtGoods.Columns.Add("goods_id", typeof(int));
            dtGoods.Columns.Add("begin_qty", typeof(string));
            foreach (int intID in new[] { 7, 3, 5 }) dtGoods.Rows.Add(intID, "");
            DataTable dtStock = new DataTable();
            dtStock.Columns.Add("goods_id", typeof(int));
            dtStock.Columns.Add("inventory_qty_su", typeof(decimal));
            dtStock.Rows.Add(5, 4m);
            dtStock.Rows.Add(9, 6m);
            dtStock.Rows.Add(DBNull.Value, 8m);
            dtStock.Rows.Add(7, -2m);
            InventoryClass.UpdateFiledValueBetweenTwoDataTables(dtGoods, dtStock, "goods_id", "inventory_qty_su", "begin_qty", false, 2);
            // Goods 7 gets -2 and goods 5 gets 4 from their own stock rows; goods 3 has no stock
            // row and keeps "", while the rows for goods 9 and for a null id match nothing.
            Assert.Equal(new[] { "-2", "", "4" }, new[] { dtGoods.Rows[0][1], dtGoods.Rows[1][1], dtGoods.Rows[2][1] });
        }

        [Fact]
        public void ExcelColumnLettersGiveZeroBasedIndexes()
        {
            // NPOIClass hides and titles the goods import template's columns through these.
            Assert.Equal(0, gFun.ExcelColumnNameToIndex("A"));
            Assert.Equal(25, gFun.ExcelColumnNameToIndex("Z"));
            Assert.Equal(26, gFun.ExcelColumnNameToIndex("AA"));
            // Lowercase is accepted: with a=1 and j=10, 1*26+10 = 36, less one for the zero-based
            // index gives 35.
            Assert.Equal(35, gFun.ExcelColumnNameToIndex("aj"));
            Assert.Equal(43, gFun.ExcelColumnNameToIndex("AR"));
        }

        [Fact]
        public void MyRoundRoundsHalvesAwayFromZero()
        {
            // To-even rounding would give 2.34 here, since 4 is even; rounding half away from zero
            // gives 2.35, and -2.35 for the negative.
            Assert.Equal(2.35m, gFun.MyRound(2.345m, 2));
            Assert.Equal(-2.35m, gFun.MyRound(-2.345m, 2));
            // 2.5 to a whole number gives 3, where to-even rounding would give 2.
            Assert.Equal(3m, gFun.MyRound(2.5m, 0));
            Assert.Equal(2.34m, gFun.MyRound(2.344m, 2));
        }

        [Fact]
        public void StrToDateReadsTheDatabaseDateText()
        {
            // The lists and statements read DATE_FORMAT(...,'%Y-%m-%d [%H:%i:%s]') through it.
            Assert.Equal(new DateTime(2024, 3, 5), gFun.StrToDate("2024-03-05"));
            // The date-only form gives midnight; this one keeps the time down to the second.
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 59), gFun.StrToDate("2024-12-31 23:59:59"));
        }

        [Fact]
        public void IdListsPutIntoSqlHoldOnlyNumbers()
        {
            // CostClass (cost recalculation), SalesClass (shipped qty of sales orders) and
            // PurchaseToSOClass (purchased qty of sales orders) splice these into their SQL.
            Assert.Equal("(3,12,7)", CallPrivate(typeof(CostClass), "IDListWithBracket", " (3, 12,7) "));
            // Missing brackets are added and spaces removed, as " (3, 12,7) " becoming "(3,12,7)"
            // shows.
            Assert.Equal("(5,6)", CallPrivate(typeof(CostClass), "IDListWithBracket", "5,6"));
            // Text that is more than an id list, such as this, raises FormatException instead of
            // being returned for the SQL.
            Assert.Throws<FormatException>(() => CallPrivate(typeof(CostClass), "IDListWithBracket", "(1) or (1=1)"));
            Assert.Equal("42", CallPrivate(typeof(CostClass), "NumericID", " 42 "));
            Assert.Throws<FormatException>(() => CallPrivate(typeof(CostClass), "NumericID", "42 or 1=1"));
            // Quotes around an id are dropped, and so is the space after the comma.
            Assert.Equal("12,7", CallPrivate(typeof(SalesClass), "NormalizeIDList", "'12', 7"));
            Assert.Throws<FormatException>(() => CallPrivate(typeof(SalesClass), "NormalizeIDList", "12,7)"));
            Assert.Equal("8", CallPrivate(typeof(PurchaseToSOClass), "SqlId", "8"));
            Assert.Throws<FormatException>(() => CallPrivate(typeof(PurchaseToSOClass), "SqlId", "8 or 1=1"));
        }

        [Fact]
        public void CopiedRowColumnNamesAreQuoted()
        {
            // sysFun.CloneTableRow builds its INSERT ... SELECT from these names.
            Assert.Equal("`goods_name`", CallPrivate(typeof(sysFun), "QuoteIdentifier", "goods_name"));
            // A backtick inside the name is doubled and the whole name is wrapped in backticks,
            // the MySQL form for quoted identifiers.
            Assert.Equal("`a``b`", CallPrivate(typeof(sysFun), "QuoteIdentifier", "a`b"));
        }

        [Fact]
        public void PostHelperSendsUrlEncodedUtf8FormData()
        {
            // HttpHelper.CreatePostHttpResponse posts its parameters as a form: the content type
            // names it, keys and values are URL-encoded, and text outside ASCII keeps its letters.
            var oPort = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so HttpListener can take that port.
            oPort.Start();
            int intPort = ((System.Net.IPEndPoint)oPort.LocalEndpoint).Port;
            oPort.Stop();
            string strPrefix = "http://127.0.0.1:" + intPort + "/";
            using (var oListener = new System.Net.HttpListener())
            {
                oListener.Prefixes.Add(strPrefix);
                oListener.Start();
                string strContentType = null, strBody = null;
                // The server task serves one request, keeps its content type and its body read as
                // UTF-8, and answers 200.
                var oServer = System.Threading.Tasks.Task.Run(() =>
                {
                    var oContext = oListener.GetContext();
                    strContentType = oContext.Request.ContentType;
                    using (var oReader = new System.IO.StreamReader(oContext.Request.InputStream, System.Text.Encoding.UTF8))
                        strBody = oReader.ReadToEnd();
                    oContext.Response.StatusCode = 200;
                    oContext.Response.Close();
                });
                // Space, &, =, + and non-ASCII letters all need encoding; left raw, an & or =
                // would split a pair in the wrong place.
                var dicParas = new System.Collections.Generic.Dictionary<string, string> { { "name", "张三 & Co" }, { "a=b", "1+1" } };
                using (var oResponse = HttpHelper.CreatePostHttpResponse(strPrefix, dicParas))
                    Assert.Equal(System.Net.HttpStatusCode.OK, oResponse.StatusCode);
                // Waiting up to 10 seconds for the handler makes sure the captured strings are set
                // before they are read.
                Assert.True(oServer.Wait(10000));
                Assert.StartsWith("application/x-www-form-urlencoded", strContentType);
                var dicGot = new System.Collections.Generic.Dictionary<string, string>();
                foreach (string strPair in strBody.Split('&'))
                {
                    string[] arrPair = strPair.Split('=');
                    // Exactly two parts per pair shows that no raw = survived in a key or value.
                    Assert.Equal(2, arrPair.Length);
                    dicGot[System.Net.WebUtility.UrlDecode(arrPair[0])] = System.Net.WebUtility.UrlDecode(arrPair[1]);
                }
                // The decoded pairs must match the originals, keys and values alike.
                Assert.Equal(dicParas, dicGot);
            }
        }
    }
}
