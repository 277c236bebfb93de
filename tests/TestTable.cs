/*
 * Creates a uniquely named MySQL log table for one test, fills it, counts the test user's server
 * connections and describes the table as a DbReceiverConfig, then drops it in Dispose. Every
 * statement runs through Execute, which opens its own connection per call using the connection
 * string from the test's app settings.
 */
using System;
using System.Configuration;
using Galmevex.Log4View;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Db;
using MySql.Data.MySqlClient;

namespace Galmevex.Tests
{
    /// <summary>
    /// A log table of its own in the test database, dropped at the end.
    /// </summary>
    internal sealed class TestTable : IDisposable
    {
        public static readonly string ConnectionString = ConfigurationManager.AppSettings["Db.ConnectionString"];

        public TestTable(string keyColumn = "Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, ", string prefix = "t")
        {
            // Prefix plus 12 hex characters of a new GUID keeps tables of different tests apart.
            // keyColumn is spliced in as is, so it must end with a comma and space, as the default
            // does.
            Name = prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute("CREATE TABLE `" + Name + "` (" + keyColumn +
                "Date DATETIME NOT NULL, Level VARCHAR(50), Thread VARCHAR(255), Logger VARCHAR(255), Message TEXT, Exception TEXT)");
        }

        public string Name { get; private set; }

        public void Insert(DateTime date, string level, string message, string exception = null)
        {
            Execute("INSERT INTO `" + Name + "` (Date, Level, Thread, Logger, Message, Exception) VALUES (@date, @level, 'main', 'Test.Logger', @message, @exception)",
                "@date", date, "@level", level, "@message", message, "@exception", exception);
        }

        /// <summary>The server's connections of the test user, open or idle in a pool.</summary>
        public long Connections()
        {
            // SUBSTRING_INDEX keeps the user name before '@', and Convert.ToInt64 accepts whatever
            // integer type the provider boxes the count in.
            return Convert.ToInt64(Execute("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = SUBSTRING_INDEX(USER(), '@', 1)"));
        }

        private object Execute(string sql, params object[] parameters)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                // Parameters arrive as name, value pairs in one flat array.
                for (var i = 0; i < parameters.Length; i += 2)
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                connection.Open();
                // ExecuteScalar returns the first column of the first row, or null for statements
                // with no result set, such as CREATE, INSERT and DROP.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The table's columns as DbConfigControl writes them, with Id or Date as key.
        /// </summary>
        public DbReceiverConfig Config(string key = "Id")
        {
            var config = new DbReceiverConfig
            {
                ConnectionString = ConnectionString, DatabaseProvider = "MySql.Data.MySqlClient", DatabaseTable = Name, RefreshInterval = 500
            };
            // Only the column whose name equals key is flagged as key; a key naming no column
            // leaves none flagged.
            Column(config, "Id", null, ParserType.Integer, typeof(int), key);
            Column(config, "Date", null, ParserType.DateTime, typeof(DateTime), key);
            Column(config, "Level", "%level", ParserType.Text, typeof(string), key);
            Column(config, "Thread", "%thread", ParserType.Text, typeof(string), key);
            Column(config, "Logger", "%logger", ParserType.Text, typeof(string), key);
            Column(config, "Message", "%message", ParserType.Text, typeof(string), key);
            Column(config, "Exception", null, ParserType.Exception, typeof(string), key);
            return config;
        }

        private static void Column(DbReceiverConfig config, string name, string pattern, ParserType parserType, Type type, string key)
        {
            config.DbColumns.Add(new DbColumnConfig { Name = name, Pattern = pattern, ParserType = parserType, Type = new SerializableType(type), IsKey = name == key });
        }

        public void Dispose()
        {
            // The generated name is quoted with backticks, as in CREATE TABLE.
            Execute("DROP TABLE `" + Name + "`");
        }
    }
}
