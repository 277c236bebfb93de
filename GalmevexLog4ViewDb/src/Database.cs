/*
 * Wraps one ADO.NET connection to a log database. The constructor resolves a DbProviderFactory,
 * first from the Provider entry of the connection string and then from connectionType, and builds
 * a DbEngine from that factory. Open creates the connection and runs the engine's session
 * commands. GetTables, GetTableSchema and TestConnection call Open themselves, but CreateCommand,
 * GetKeyQuery and GetCountQuery need an earlier successful Open. Quoting, parameter naming and
 * query text all come from the DbEngine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Galmevex.Log4View.App;
using Galmevex.Log4View.Utils;
using Galmevex.Log4View.Utils.Logging;

namespace Galmevex.Log4View.Db
{
	internal class Database : IDisposable
	{
		private readonly DbProviderFactory _factory;
	    private readonly DbEngine _dbEngine;
	    private DbConnection _connection;
	    private readonly ConnectionString _connectionString;

		private readonly ILogger _log = LogManager.GetCurrentClassLogger();

		public Database(string connectionType, string connectionString)
		{
			Guard.ArgumentNotNullOrEmptyString(connectionType, "connectionType");
			Guard.ArgumentNotNullOrEmptyString(connectionString, "connectionString");

			_connectionString = new ConnectionString(connectionString);
			_factory = GetDbProviderFactory(_connectionString);

			// This runs only when the connection string names no recognised provider.
			// connectionType is either an invariant name such as "System.Data.SqlClient", or
			// "ClassName, AssemblyName" such as "My.FooConnection, My.Data", which is split at the
			// first comma.
			if (_factory == null)
			{
				var className = connectionType;
				var assemblyName = "";
				var commaIndex = connectionType.IndexOf(',');
				if (commaIndex > -1)
				{
					className = connectionType.Substring(0, commaIndex).Trim();
					if (connectionType.Length > commaIndex + 1)
						assemblyName = connectionType.Substring(commaIndex + 1).Trim();
				}

				// A value like ", Asm" leaves className empty, so neither branch runs and the
				// check below throws.
				if (string.IsNullOrEmpty(assemblyName) && className != "")
				{
					_factory = DbProviderFactories.GetFactory(connectionType);
				}
				else if (className != "" && !string.IsNullOrEmpty(assemblyName))
				{
					_factory = GetProviderFactoryFromConnectionClass(className, assemblyName);
				}
			}
			if (_factory == null)
			{
				throw new Log4ViewException("Could not create DbProviderFactory with ConnectionString {0} and ConnectionType {1}",
					connectionString, connectionType);
			}

			_dbEngine = DbEngine.Create(_factory);
		}

		/// <summary>
		/// Substrings are tested on the lowercased provider in this order. For example "SQLNCLI11"
		/// becomes "sqlncli11", which starts with "sqlncli" and maps to SqlClient. An empty or
		/// unmatched provider returns null, so the caller falls back to connectionType.
		/// </summary>
		private static DbProviderFactory GetDbProviderFactory(ConnectionString connectionString)
		{
			var provider = connectionString.Provider;
			if (string.IsNullOrEmpty(provider))
			{
				return null;
			}
			provider = provider.ToLowerInvariant();

			DbProviderFactory factory = null;
			if (provider.Contains("oledb"))
			{
				factory = DbProviderFactories.GetFactory("System.Data.OleDb");
			}
			else if (provider.Contains("odbc"))
			{
				factory = DbProviderFactories.GetFactory("System.Data.Odbc");
			}
			else if (provider.StartsWith("sqlncli"))
			{
				factory = DbProviderFactories.GetFactory("System.Data.SqlClient");
			}
			else if (provider.Contains("sqlserverce"))
			{
				factory = DbProviderFactories.GetFactory("System.Data.SqlServerCe.3.5");
			}
			else if (provider.Contains("oracle"))
			{
				factory = DbProviderFactories.GetFactory("System.Data.OracleClient");
			}
			return factory;
		}

		/// <summary>
		/// Returns the first DbProviderFactory subclass whose static Instance field creates a
		/// connection of exactly className. A failure on one type is swallowed so the scan goes on.
		/// If loading the assembly or listing its types throws, assemblyName is retried as an
		/// invariant provider name.
		/// </summary>
		private static DbProviderFactory GetProviderFactoryFromConnectionClass(string className, string assemblyName)
		{
			try
			{
				var assembly = Assembly.Load(new AssemblyName(assemblyName));

				foreach (var type in assembly.GetTypes())
				{
					try
					{
						if (type.IsSubclassOf(typeof(DbProviderFactory)))
						{
							var factory = (DbProviderFactory)type.InvokeMember("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField, null, null, new object[] { }, CultureInfo.CurrentCulture);
							if (factory != null)
							{
								var tempConnection = factory.CreateConnection();
								if (tempConnection != null && className == tempConnection.GetType().FullName)
								{
									return factory;
								}
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
				return DbProviderFactories.GetFactory(assemblyName);
			}
			return null;
		}

	    public string QuoteName(string fieldName)
	    {
            return _dbEngine.EnQuote(fieldName);
	    }

        public string GetParameterName(int index)
        {
			return _dbEngine.GetParameterName(index);
        }

	    public object GetParameterValue(MessageKey key)
	    {
		    return _dbEngine.GetParameterValue(key);
	    }

		/// <summary>
		/// Needs an earlier successful Open, because _connection is null until then and again after
		/// Close.
		/// </summary>
		public DbCommand CreateCommand()
		{
			return _connection.CreateCommand();
		}

		public List<string> GetTables( )
		{
		    // Any exception, including one from Open, is logged as a warning and turns into a null
		    // result rather than an empty list.
		    try
		    {
		        Open();
				return _dbEngine.GetTables(_connection);
		    }
		    catch (Exception ex)
		    {
				_log.Warn("Exception while fetching tables from database", ex);
			}
			return null;
		}

		public DataColumnCollection GetTableSchema(string tableName)
		{
			Open();
			// Open stays outside the try, so connection errors reach the caller. A failing query,
			// or a factory with no data adapter, yields null instead.
			try
			{
				using (var command = _connection.CreateCommand())
				{
					// WHERE 1=2 matches no rows, so FillSchema reads only the column metadata.
					command.CommandText = string.Format("SELECT * from {0} WHERE 1=2", _dbEngine.EnQuote(tableName));
					var dataAdapter = _factory.CreateDataAdapter();
					if (dataAdapter != null)
					{
						dataAdapter.SelectCommand = command;
						var table = new DataTable();
						dataAdapter.FillSchema(table, SchemaType.Source);
						return table.Columns;
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
			return null;
		}

		public void Open()
		{
			if (!IsOpen)
			{
				_connection = _factory.CreateConnection();

				if (_connection != null)
				{
					// The stored connection string is passed through Adjust with the engine's
					// ignore sections before the provider sees it.
					_connection.ConnectionString = _connectionString.Adjust(_dbEngine.ConnectionStringIgnoreSections);
					_connection.Open();

					// These commands run in order on each newly opened connection, before any
					// caller query.
					foreach (var sql in _dbEngine.InitSessionCommands)
					{
						using var command = _connection.CreateCommand();
						command.CommandText = sql;
						command.ExecuteNonQuery();
					}

					_log.Info("Database was opened successfully.");
				}
			}
		}

		public void Close()
		{
			if (IsOpen)
			{
				_connection.Close();
				_log.Info("Database was closed.");
			}
			// The field is cleared even when the connection is not open, so a connection left in a
			// failed state is dropped and the next Open builds a new one.
			_connection = null;
		}

		private bool IsOpen
		{
			get { return _connection != null && _connection.State == ConnectionState.Open; }
		}

        public void Dispose()
        {
            Close();
        }

        internal class ConnectionResult
        {
            public bool Result { get; set; }
            public Exception LastError { get; set; }
        }

        public ConnectionResult TestConnection()
        {
            var connectionResult = new ConnectionResult { Result = true };
	        // An already open connection counts as success and is left open. Otherwise the test
	        // opens a connection and the finally block closes it again, so a passing test leaves
	        // the database closed.
	        if (IsOpen)
	        {
		        return connectionResult;
	        }

	        try
            {
                Open();
                return connectionResult;
            }
            catch (Exception ex)
            {
                _log.Debug("Exception in TestConnection", ex);
                // A failure is reported through LastError and Result=false and is not rethrown.
                connectionResult.LastError = ex;
                connectionResult.Result = false;
                return connectionResult;
            }
            finally
            {
                Close();
            }
        }

		public DbCommand GetKeyQuery(string keyName, string tableName, string sortOrder)
	    {
		    // Needs an open connection. The table name is quoted here before the engine builds the
		    // query.
		    var command = _connection.CreateCommand();
		    command.CommandText = _dbEngine.GetKeyQuery(keyName, QuoteName(tableName), sortOrder);
		    return command;
	    }

		public DbCommand GetCountQuery(string tableName)
		{
			var command = _connection.CreateCommand();
			command.CommandText = _dbEngine.GetCountQuery(tableName);
			return command;
		}

		public string GetReadQuery(StringBuilder columnNames, string tableName, string whereClause, string keyName, int maxSize)
		{
			return _dbEngine.GetReadQuery( columnNames, tableName, whereClause, keyName, maxSize);
		}
	}
}
