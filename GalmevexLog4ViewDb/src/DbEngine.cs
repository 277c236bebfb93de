/*
 * Builds the SQL text and connection settings that differ between database providers, so the rest
 * of the reader can talk to any of them through one type. Create picks a subclass from the
 * provider factory's type name, and each subclass overrides only what its dialect changes:
 * identifier quoting, parameter placeholders, row limiting in the key and read queries, table
 * listing and session setup. Values produced here are meant to fit together, for example parameter
 * names from GetParameterName with values from GetParameterValue, and Oracle's date string with
 * its session timestamp format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Globalization;
using Galmevex.Log4View.Utils.Logging;

namespace Galmevex.Log4View.Db
{
	internal class DbEngine
	{
		protected readonly ILogger Log = LogManager.GetCurrentClassLogger();
		protected DbEngine() {}

		public static DbEngine Create(DbProviderFactory factory)
		{
			// Matches on the full type name, so the provider assemblies need not be referenced;
			// both Oracle factory names map to the same engine.
			switch (factory.GetType().FullName)
			{
				case "System.Data.SqlClient.SqlClientFactory":
					return new SqlServerEngine();
				case "System.Data.OracleClient.OracleClientFactory":
				case "Oracle.DataAccess.Client.OracleClientFactory":
					return new OracleEngine();
				case "System.Data.OleDb.OleDbFactory":
					return new OleDbEngine();
				case "System.Data.Odbc.OdbcFactory":
					return new OdbcEngine();
				case "MySql.Data.MySqlClient.MySqlClientFactory":
					return new MySqlEngine();
				case "IBM.Data.DB2.DB2Factory":
					return new DB2Engine();
			}
			// Any other provider gets the generic behaviour defined in this base class.
			return new DbEngine();
		}

		public virtual List<string> GetTables(DbConnection connection)
		{
			List<string> items = new List<string>();
			try
			{
				var schema = connection.GetSchema("Tables");
				// Takes column 2 of each schema row as the table name. If anything throws, the
				// warning is logged and the list built so far is returned unsorted, possibly
				// empty, instead of the exception.
				items.AddRange(schema.Rows.Cast<System.Data.DataRow>().Select(row => (string)row[2]));
				items.Sort();
			}
			catch (Exception e)
			{
				Log.Warn("Exception in GetTables", e);
			}
			return items;
		}

		public virtual string EnQuote(string columnName)
		{
			// The generic engine leaves identifiers unquoted.
			return columnName;
		}

		public virtual string GetParameterName(int index)
		{
			// A positional "?" placeholder; the index is ignored, so parameters must be added in
			// the order they appear in the query.
			return "?";
		}

		public virtual IEnumerable<string> InitSessionCommands
		{
			get
			{
				return new string[] { };
			}
		}

		public virtual IEnumerable<string> ConnectionStringIgnoreSections
		{
			get
			{
				return new string[] {"server spn"};
			}
		}

		public virtual string GetKeyQuery(string keyName, string tableName, string sortOrder)
		{
			// With keyName Id, tableName Log and sortOrder DESC this yields "SELECT TOP 1 Id FROM
			// Log ORDER BY Id DESC".
			return string.Format("SELECT TOP 1 {0} FROM {1} ORDER BY {0} {2}", keyName, tableName, sortOrder);
		}

		public virtual object GetParameterValue(MessageKey key)
		{
			return key.Value; // for most case the generic type is sufficient
		}

		public virtual string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			// Newest keys come first; this form has no row limit, so maxSize only takes effect in
			// the overrides that use it.
			return string.Format("SELECT {0} FROM {1} {2} ORDER BY {3} DESC", columnNames, tableName, whereClause,
								 keyName);
		}

		public virtual string GetCountQuery(string tableName)
		{
			return string.Format("SELECT COUNT(*) FROM {0}", tableName);
		}
	}

	internal class SqlServerEngine : DbEngine
	{
		public override List<string> GetTables(DbConnection connection)
		{
		    var items = new List<string>();
			try
			{
                var schema = connection.GetSchema("Tables");
                // Keeps only rows whose column 3 is "BASE TABLE", so views are left out of the
                // list.
                items.AddRange(
                    schema.Rows
                        .Cast<System.Data.DataRow>()
                        .Select(row => new {row, type = (string) row[3]})
                        .Where(e => e.type == "BASE TABLE")
                        .Select(e => (string) e.row[2]));
				items.Sort();
			}
			catch (Exception e)
			{
				Log.Warn("Exception in GetTables", e);
			}
			return items;
		}

		public override string EnQuote(string columnName)
		{
			// Already bracketed names pass through unchanged; "Level" becomes "[Level]".
			return columnName.StartsWith("[") ? columnName : "[" + columnName + "]";
		}

		public override string GetParameterName(int index)
		{
			// Named placeholders, so index 2 gives "@PAR2".
			return "@PAR" + index;
		}

		public override IEnumerable<string> ConnectionStringIgnoreSections
		{
			get
			{
				return new string[] {"Server SPN", "Provider"};
			}
		}

		public override string GetKeyQuery(string keyName, string tableName, string sortOrder)
		{
			return string.Format("select TOP 1 {0} from {1} ORDER BY {0} {2}", keyName, tableName, sortOrder);
		}

		public override string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			return string.Format("SELECT TOP {4} {0} FROM {1} {2} ORDER BY {3} DESC", columnNames, tableName, whereClause,
								 keyName, maxSize);
		}

		public override string GetCountQuery(string tableName)
		{
			// Single quotes are doubled so the name can sit inside a string literal.
			var literal = tableName == null ? null : tableName.Replace("'", "''");
			// Reads the stored row count from sysindexes for the heap or clustered index instead
			// of counting rows.
			return string.Format("SELECT rowcnt AS [RowCount] FROM sysindexes WHERE indid IN (1,0) AND OBJECTPROPERTY(id, 'IsUserTable') = 1 AND OBJECT_NAME(id) = '{0}'", literal);
		}

		public override IEnumerable<string> InitSessionCommands
		{
			get
			{
				// Read uncommitted lets reads proceed without waiting on locks held by writers.
				return new string[] { "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED" };
			}
		}
	}

	internal class OracleEngine : DbEngine
	{
		public override List<string> GetTables(DbConnection connection)
		{
			List<string> items = new List<string>();
			try
			{
				var cmd = connection.CreateCommand();
				// USER_TABLES lists only the tables owned by the connected user.
				cmd.CommandText = "SELECT table_name FROM USER_TABLES";
				var reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					items.Add(reader.GetString(0));
				}
				items.Sort();
			}
			catch (Exception e)
			{
				Log.Warn("Exception in GetTables", e);
			}
			return items;
		}

		public override string GetParameterName(int index)
		{
			return ":PAR" + index;
		}

		public override IEnumerable<string> InitSessionCommands
		{
			get
			{
				// This format must agree with the string GetParameterValue produces for DateTime
				// keys.
				return new string[] { "alter session set nls_timestamp_format = 'YYYY-MM-DD HH24:MI:SS.FF'" };
			}
		}

		public override object GetParameterValue(MessageKey key)
		{
			// Dates are sent as text in the session's timestamp format; every other key type is
			// sent as its ToString value.
			if (key.Type == typeof (DateTime))
				return ((DateTime) key.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			return key.Value.ToString();
		}

		public override string EnQuote(string columnName)
		{
			// Unquoted names are upper-cased before quoting, so "level" becomes "LEVEL" in double
			// quotes.
			return columnName.StartsWith("\"") ? columnName : "\"" + columnName.ToUpperInvariant() + "\"";
		}

		public override string GetKeyQuery(string keyName, string tableName, string sortOrder)
		{
			// The ordering sits in a subquery because ROWNUM is assigned before ORDER BY is
			// applied.
			return string.Format("SELECT * FROM ( SELECT {0} FROM {1} ORDER BY {0} {2}) WHERE ROWNUM = 1", keyName, tableName, sortOrder);
		}

		public override string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			return string.Format("SELECT * FROM ( SELECT {0} FROM {1} {2} ORDER BY {3} DESC) WHERE ROWNUM <= {4}", columnNames, tableName, whereClause,
								 keyName, maxSize);
		}
	}

	class MySqlEngine : DbEngine
	{
		public override string GetParameterName(int index)
		{
			return "@PAR" + index;
		}

		public override string EnQuote(string columnName)
		{
			// Backticks are MySQL's identifier quotes; already quoted names pass through.
			return columnName.StartsWith("`") ? columnName : "`" + columnName + "`";
		}

		public override string GetKeyQuery(string keyName, string tableName, string sortOrder)
		{
			return string.Format("SELECT {0} FROM {1} ORDER BY {0} {2} LIMIT 1", keyName, tableName, sortOrder);
		}

		public override string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			// LIMIT caps the newest rows at maxSize.
			return string.Format("SELECT {0} FROM {1} {2} ORDER BY {3} DESC LIMIT {4}", columnNames, tableName, whereClause, keyName, maxSize);
		}
	}

	class DB2Engine : DbEngine
	{
		public override string GetKeyQuery(string keyName, string tableName, string sortOrder)
		{
			return string.Format("SELECT {0} FROM {1} ORDER BY {0} {2} FETCH FIRST 1 ROWS ONLY", keyName, tableName, sortOrder);
		}
		public override string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			// FETCH FIRST caps the result at maxSize rows.
			return string.Format("SELECT {0} FROM {1} {2} ORDER BY {3} DESC FETCH FIRST {4} ROWS ONLY", columnNames, tableName, whereClause, keyName, maxSize);
		}
	}

	class OleDbEngine : DbEngine
	{
		public override string EnQuote(string columnName)
		{
			// Quotes with brackets, the same way as the SQL Server engine.
			return columnName.StartsWith("[") ? columnName : "[" + columnName + "]";
		}

		public override IEnumerable<string> ConnectionStringIgnoreSections
		{
			get
			{
				// Unlike the base engine, it lists no connection string sections to ignore.
				return new string[] { };
			}
		}
	}

	/// <summary>
	/// Uses the base engine's behaviour unchanged.
	/// </summary>
	class OdbcEngine : DbEngine
	{
	}
}
