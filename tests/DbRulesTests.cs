/*
 * Checks the database receiver's building blocks without a live database: message keys, column
 * lists, connection string sections, provider resolution, each engine's SQL dialect and the
 * mapping between CLR types and DbType. The expected strings spell out each dialect's quoting, row
 * limiting and parameter prefixes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using Galmevex.Log4View;
using Galmevex.Log4View.App;
using Galmevex.Log4View.Db;
using Galmevex.Log4View.Utils;
using Xunit;

namespace Galmevex.Tests
{
    public class DbRulesTests
    {
        [Fact]
        public void MessageKey_InitsToMinimum_ComparesAndFormatsDates()
        {
            var intKey = new MessageKey("Id", typeof(int));
            // Init sets an int key to int.MinValue, so every real id compares above it.
            intKey.Init();
            Assert.Equal(int.MinValue, intKey.Value);
            Assert.True(intKey.IsUnique);
            // Comparing with a long returns 1, while an int 5 compares above the initial value.
            Assert.Equal(1, intKey.CompareTo(5L));
            Assert.True(intKey.CompareTo(5) < 0);
            Assert.True(intKey.Equals(int.MinValue));

            var dateKey = new MessageKey("Date", typeof(DateTime));
            dateKey.Init();
            // A date key starts at the earliest SQL Server datetime and is not unique, because
            // timestamps can repeat.
            Assert.Equal(new DateTime(1753, 1, 1), dateKey.Value);
            Assert.False(dateKey.IsUnique);
            dateKey.Value = new DateTime(2026, 2, 3, 4, 5, 6, 7);
            // The parameter value uses a fixed year-month-day form with a T separator and
            // milliseconds.
            Assert.Equal("2026-02-03T04:05:06.007", dateKey.ParameterValue);
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // A Buddhist calendar year and a "." time separator must not reach the query.
                foreach (var name in new[] { "th-TH", "fi-FI" })
                {
                    // Both formats must stay the same under these cultures; the finally block
                    // restores the culture for other tests.
                    CultureInfo.CurrentCulture = new CultureInfo(name);
                    Assert.Equal("2026-02-03T04:05:06.007", dateKey.ParameterValue);
                    Assert.Equal("2026-02-03 04:05:06.007", new OracleEngine().GetParameterValue(dateKey));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(DbType.DateTime, dateKey.DbType);
            // A string key is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => new MessageKey("Name", typeof(string)));
        }

        [Fact]
        public void DBColumns_ChooseKeyAndDateColumns()
        {
            // A new list has an int Id key and no date column.
            var columns = new DBColumns();
            Assert.Equal("Id", columns.KeyColumn.Name);
            Assert.Equal(typeof(int), columns.Key.Type);
            Assert.Null(columns.DateColumn);
            // Stamp is marked as a key, but KeyColumn stays Id. Stamp becomes the date column
            // through its %UtcDate pattern even though it is text, and once index 1 is removed,
            // Logged takes over through its DateTime parser.
            columns.Add(new DBColumn("Stamp", "%UtcDate", ParserType.Text, true, typeof(string)));
            columns.Add(new DBColumn("Logged", null, ParserType.DateTime, false, typeof(DateTime)));
            Assert.Equal("Id", columns.KeyColumn.Name);
            Assert.Equal("Stamp", columns.DateColumn.Name);
            columns.RemoveAt(1);
            Assert.Equal("Logged", columns.DateColumn.Name);

            // A DataColumn named ProcessId of type int, or an auto-increment long, becomes a key;
            // a string column does not.
            Assert.True(new DBColumn(new DataColumn("ProcessId", typeof(int))).IsKey);
            Assert.True(new DBColumn(new DataColumn("Seq", typeof(long)) { AutoIncrement = true }).IsKey);
            Assert.False(new DBColumn(new DataColumn("Message", typeof(string))).IsKey);
        }

        [Fact]
        public void ConnectionString_ReadsAndDropsSections()
        {
            // Keys match without regard to case, spaces around entries are trimmed, and Adjust
            // rejoins the remaining sections with ";" and no spaces.
            var cs = new ConnectionString("Provider=SQLOLEDB; Data Source=srv;Initial Catalog=logs;Server SPN=x;User Id=me");
            Assert.Equal(new[] { "SQLOLEDB", "srv", "logs" }, new[] { cs.Provider, cs.Datasource, cs.Database });
            Assert.True(cs.ContainsKey("user id"));
            Assert.Equal("Data Source=srv;Initial Catalog=logs;User Id=me", cs.Adjust(new[] { "server spn", "PROVIDER" }));
        }

        [Fact]
        public void Database_ResolvesProvider_FromClassAndAssembly_InvariantName_OrConnectionString()
        {
            const string cs = "Server=localhost;Database=logs";
            // A class-and-assembly name, an invariant name and a Provider entry in the connection
            // string each choose the dialect. The Provider entry wins over the invariant name,
            // giving SQL Server brackets.
            Assert.Equal("`Log`", new Database("MySql.Data.MySqlClient.MySqlConnection, MySql.Data", cs).QuoteName("Log"));
            Assert.Equal("@PAR1", new Database("MySql.Data.MySqlClient", cs).GetParameterName(1));
            Assert.Equal("[Log]", new Database("MySql.Data.MySqlClient", "Provider=SQLNCLI11;" + cs).QuoteName("Log"));
            // An unknown connection class gives Log4ViewException, while an empty provider name
            // gives ArgumentException.
            Assert.Throws<Log4ViewException>(() => new Database("No.Such.Connection, MySql.Data", cs));
            Assert.Throws<ArgumentException>(() => new Database("", cs));
        }

        [Fact]
        public void DbEngines_WriteTheirDialects()
        {
            var cols = new StringBuilder("a, b");
            // SQL Server limits rows with TOP, MySQL with LIMIT, DB2 with FETCH FIRST and Oracle
            // with ROWNUM in a nested query, while ODBC adds no limit.
            Assert.Equal("SELECT TOP 10 a, b FROM [T] WHERE x ORDER BY [Id] DESC",
                DbEngine.Create(SqlClientFactory.Instance).GetReadQuery(cols, "[T]", "WHERE x", "[Id]", 10));
            // The table name is a string literal in this query, so its quote is doubled.
            Assert.Equal("SELECT rowcnt AS [RowCount] FROM sysindexes WHERE indid IN (1,0) AND OBJECTPROPERTY(id, 'IsUserTable') = 1 AND OBJECT_NAME(id) = 'O''Log'",
                new SqlServerEngine().GetCountQuery("O'Log"));
            var oracle = new OracleEngine();
            Assert.Equal(new[] { "\"LOG\"", ":PAR0", "SELECT * FROM ( SELECT Id FROM T ORDER BY Id DESC) WHERE ROWNUM = 1" },
                new[] { oracle.EnQuote("Log"), oracle.GetParameterName(0), oracle.GetKeyQuery("Id", "T", "DESC") });
            var key = new MessageKey("Date", typeof(DateTime)) { };
            key.Init();
            // Oracle writes dates with a space instead of a T.
            Assert.Equal("1753-01-01 00:00:00.000", oracle.GetParameterValue(key));
            Assert.Equal("SELECT a, b FROM T WHERE x ORDER BY Id DESC LIMIT 10", new MySqlEngine().GetReadQuery(cols, "T", "WHERE x", "Id", 10));
            Assert.Equal("SELECT Id FROM T ORDER BY Id ASC FETCH FIRST 1 ROWS ONLY", new DB2Engine().GetKeyQuery("Id", "T", "ASC"));
            Assert.Equal("SELECT a, b FROM T WHERE x ORDER BY Id DESC", new OdbcEngine().GetReadQuery(cols, "T", "WHERE x", "Id", 10));
            // The OleDb engine drops no connection string sections.
            Assert.Empty(new OleDbEngine().ConnectionStringIgnoreSections);
        }

        [Fact]
        public void TypeConversions_BetweenClrAndDbTypes()
        {
            // char maps to String, and in the other direction Xml gives DBNull.
            Assert.Equal(new[] { "Int32", "String", "DateTime", "Guid" },
                new[] { typeof(int), typeof(char), typeof(DateTime), typeof(Guid) }.Select(t => t.ToDbType().ToString()));
            Assert.Equal(new[] { typeof(string), typeof(DateTime), typeof(sbyte), typeof(DBNull) },
                new[] { DbType.AnsiString, DbType.Date, DbType.SByte, DbType.Xml }.Select(DbReceiver.ConvertDbType));
        }
    }
}
