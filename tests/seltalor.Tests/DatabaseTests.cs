/*
 * Runs queries against a live database to check MysqlClass.GetOneValue's result codes, the SQL
 * helpers gFun.SngQuote and gFun.SqlLike, and a private ExcelHelper lookup reached by reflection.
 * DatabaseFixture writes connection settings into an ini and reloads MysqlClass from it, and xUnit
 * builds it once for the database collection before any of its tests. Tests that need rows insert
 * them under negative ids and delete them in finally blocks by those ids.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// The connection settings as the login window leaves them in the local ini, pointed at the
    /// MariaDB that test.sh starts with the shipped schema (port in SELTALOR_TEST_DB_PORT).
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            // A GUID in the file name gives each fixture its own ini, so values from an earlier
            // file cannot mix in.
            IniFile oIni = new IniFile(Path.Combine(Path.GetTempPath(), "seltalor-tests-" + Guid.NewGuid().ToString("N") + ".ini"));
            oIni.WriteString(gConst.INI_DATABASE, gConst.INI_DB_SERVER, "127.0.0.1");
            // Without the variable the port falls back to 3306; a non-numeric value makes
            // int.Parse throw, and the fixture fails.
            oIni.WriteInt(gConst.INI_DATABASE, gConst.INI_DB_PORT, int.Parse(Environment.GetEnvironmentVariable("SELTALOR_TEST_DB_PORT") ?? "3306"));
            oIni.WriteString(gConst.INI_DATABASE, gConst.INI_DB_USER, "seltalor");
            oIni.WriteString(gConst.INI_DATABASE, gConst.INI_DB_PASSWORD, "seltalor");
            MysqlClass.ReloadSettings(oIni);
        }
    }

    /// <summary>
    /// Tests in one xUnit collection share a single fixture instance and do not run in parallel
    /// with one another.
    /// </summary>
    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    [Collection("database")]
    public class DatabaseTests
    {
        [Fact]
        public void ConnectionFromIniSettingsFindsTheUpgradedSchema()
        {
            // DBClass.UpdateDBStructure reads this version and skips every step up to it.
            ResultClass oVersion = MysqlClass.GetOneValue("select version_no from db_version where owner_id=-1");
            // Code 1 marks a value found, against 0 for no row and -1 for an error in the next
            // test.
            Assert.Equal(1, oVersion.Code);
            Assert.Equal("19", oVersion.Result);
            Assert.Equal("NO_ENGINE_SUBSTITUTION", MysqlClass.GetOneValue("select @@SESSION.sql_mode").Result);
        }

        [Fact]
        public void GetOneValueTellsNoRowFromAnError()
        {
            Assert.Equal(0, MysqlClass.GetOneValue("select user_id from user where user_id=-12345").Code);
            ResultClass oError = MysqlClass.GetOneValue("select no_such_column from user");
            Assert.Equal(-1, oError.Code);
            Assert.Contains("no_such_column", oError.Result);
        }

        [Fact]
        public void QuotedTextReachesTheDatabaseAsTyped()
        {
            // gFun.SngQuote puts names, remarks and dates into the SQL the screens save with.
            const string strText = @"O'Brien \ 5"" C:\new\";
            // The text mixes a single quote, a double quote and backslashes, one of them last,
            // where in MySQL it could otherwise escape the closing quote.
            Assert.Equal(strText, MysqlClass.GetOneValue("select " + gFun.SngQuote(strText)).Result);
        }

        [Fact]
        public void KeywordSearchFindsNamesWithQuotes()
        {
            const string strName = "O'Brien Tools";
            // The row goes in through a parameter, so the stored name does not depend on the
            // helpers being tested.
            using (MySqlCommand cmd = new MySqlCommand("insert into goods(owner_id, goods_code, goods_name) values(-99, 'T-LIKE', @name)", MysqlClass.Connection))
            {
                cmd.Parameters.AddWithValue("@name", strName);
                cmd.ExecuteNonQuery();
            }
            try
            {
                // A fragment from the middle of the name, itself starting with a quote, must still
                // find the row.
                ResultClass oFound = MysqlClass.GetOneValue("select goods_name from goods where owner_id=-99 and goods_name like " + gFun.SqlLike("'Brien T"));
                Assert.Equal(strName, oFound.Result);
                // A fragment that is not in the name finds no row, so Code is 0 rather than -1.
                Assert.Equal(0, MysqlClass.GetOneValue("select goods_name from goods where owner_id=-99 and goods_name like " + gFun.SqlLike("Brien's")).Code);
            }
            finally
            {
                using (MySqlCommand cmd = new MySqlCommand("delete from goods where owner_id=-99", MysqlClass.Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void GoodsMadeWithoutAPurchaseRateAreCostedAtTheirPurchasePrice()
        {
            // The goods screen and the import insert no ex_rate_purchase; a never-bought good's
            // rows are costed at purchase_price*ex_rate_purchase (CostClass.OldQtyAndOutCost.cs).
            new MySqlCommand("insert goods(goods_name, goods_code, purchase_price, owner_id) values('C', 'T-RATE', 4, -98)", MysqlClass.Connection).ExecuteNonQuery();
            try
            {
                // With purchase_price 4, the column's default rate must make the rounded product
                // come out as 4.00.
                Assert.Equal("4.00", MysqlClass.GetOneValue("select round(purchase_price*ex_rate_purchase, 2) from goods where owner_id=-98").Result);
            }
            finally
            {
                new MySqlCommand("delete from goods where owner_id=-98", MysqlClass.Connection).ExecuteNonQuery();
            }
        }

        [Fact]
        public void PrintedDocumentsShowTheirContact()
        {
            // PrintDoc's header: a sales document prints the contact it was saved with, a purchase
            // document the supplier's default contact.
            Action<string> Execute = strSQL => new MySqlCommand(strSQL, MysqlClass.Connection).ExecuteNonQuery();
            // Partners -90 and -80 each get one non-default and one default contact; row_id values
            // -91 to -94 are all caught by the cleanup's row_id<-90.
            Execute("insert into customer_supplier_contact(row_id, contact, customer_supplier_id, is_default, tel) values " +
                "(-91, 'Wang Wu', -90, 0, '010-1'), (-92, 'Li Si', -90, 1, '010-2'), (-93, 'Qian Liu', -80, 1, '020-3'), (-94, 'Zhao Qi', -80, 0, '020-4')");
            Execute("insert into so(soid, customer_id, customer_contact_id) values (-95, -90, -91)");
            Execute("insert into po(poid, supplier_id) values (-96, -80)");
            try
            {
                MethodInfo oMethod = typeof(ExcelHelper).GetMethod("GetDocNames", BindingFlags.NonPublic | BindingFlags.Static);
                DataRow drSO = (DataRow)oMethod.Invoke(null, new object[] { "so", "soid", "-95" });
                DataRow drPO = (DataRow)oMethod.Invoke(null, new object[] { "po", "poid", "-96" });
                // The sales order was saved with contact -91, not -90's default, and gets that
                // contact; the purchase order names no contact and gets -93, the default of
                // supplier -80.
                Assert.Equal(new[] { "Wang Wu", "010-1", "Qian Liu", "020-3" },
                    new[] { drSO["customer_contact"], drSO["customer_tel"], drPO["supplier_contact"], drPO["supplier_tel"] });
            }
            finally
            {
                Execute("delete from customer_supplier_contact where row_id<-90");
                Execute("delete from so where soid=-95");
                Execute("delete from po where poid=-96");
            }
        }
    }
}
