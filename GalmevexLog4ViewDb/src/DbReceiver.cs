/*
 * Polls a database table for new log messages on a background thread and hands each batch to the
 * receiver base. Start opens the connection, settles the message key, and builds a read query that
 * selects rows beyond the last key seen. It then starts a loop that reads and sleeps for the
 * refresh interval. Each row becomes a message through the configured columns in select order, and
 * the highest key read bounds the next pass. A non-unique key is read with ">=" and a sync count
 * drops boundary rows already delivered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Galmevex.Log4View.App;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Message;
using Galmevex.Log4View.Receiver;
using Galmevex.Log4View.Table;
using Galmevex.Log4View.Utils;
using Galmevex.Log4View.Utils.Logging;

namespace Galmevex.Log4View.Db
{
	public class DbReceiver : LogReceiver
	{
		#region fields

		/// <summary>
		/// Lower bound, in milliseconds, for the polling pause; also the time Dispose waits for the
		/// thread before aborting it.
		/// </summary>
		private const int MinRefreshInterval = 500;
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
		private readonly Database _database;
		private readonly string _tableName;
		private readonly int _refreshInterval;
		private DbCommand _readQuery;
		private DbCommand _countQuery;
		private DbCommand _lastMessageQuery;
		private Thread _monitoringThread;
		private bool _terminateThread;
		private bool _cancelRead;
		private int _errorCount;
		private DBColumns _columns;
		/// <summary>
		/// How many rows carried the highest key at the end of the previous pass; used to skip
		/// those rows when a non-unique key is re-read with "&gt;=".
		/// </summary>
		private int _syncCount;
		private double _initialMessageCount;
		private MessageKey _messageKey;

		#endregion
        
        public DbReceiver(IReceiverFactory factory, ReceiverConfig receiverConfig)
            : base(factory, receiverConfig)
		{
			var config = (DbReceiverConfig) receiverConfig;
			_columns = new DBColumns(config.DbColumns);
			// The key from the columns may be null; InitMessageKey then derives one from the table
			// schema.
			_messageKey = _columns.Key;
			_tableName = config.DatabaseTable;
			_database = new Database(config.DatabaseProvider, config.ConnectionString);
			// A configured interval of 200 becomes 500; 2000 stays 2000.
			_refreshInterval = Math.Max(config.RefreshInterval, MinRefreshInterval);
        }

        /// <summary>
        /// The new columns reach the queries only when Start builds them again.
        /// </summary>
        public DBColumns Columns
        {
            set
            {
                _columns = value;
                _messageKey = _columns.Key;
            }
        }

        #region public methods

        /// <summary>
        /// Order matters: the connection must be open to read the schema in InitMessageKey, and
        /// CreateQueries needs the key's name, type and uniqueness.
        /// </summary>
        public override void Start()
		{
			_errorCount = 0;
			_database.Open();
			InitMessageKey();
			CreateQueries();
			ReceiveMessages = true;
			_monitoringThread = new Thread(MonitorDatabase) {
				Name = "Monitor DB " + _tableName,
				IsBackground = true
			};
			_monitoringThread.Start();
		}

        private void CreateQueries()
        {
            _readQuery = CreateReadQuery();
            _countQuery = _database.GetCountQuery(_tableName);
            _lastMessageQuery = _database.GetKeyQuery(_messageKey.Name, _tableName, "DESC");
        }

        /// <summary>
        /// The select list follows the column enumeration order, which ReadDatabase relies on when
        /// it pairs each row value with a column by index. Parameter 0 always holds the key, and
        /// parameters 1 and 2 hold the date range.
        /// </summary>
        private DbCommand CreateReadQuery()
        {
            var cols = new StringBuilder();
            foreach (var column in _columns)
            {
                if (cols.Length > 0)
                    cols.Append(", ");
                cols.Append(_database.QuoteName(column.Name));
            }
            var command = _database.CreateCommand();
            var parameterName = _database.GetParameterName(0);
            // A non-unique key uses ">=" so rows sharing the last key read are fetched again;
            // ReadDatabase then skips the ones already delivered.
            var compareOperator = _messageKey.IsUnique ? ">" : ">=";
            var keyField = _database.QuoteName(_messageKey.Name);
            var tableName = _database.QuoteName(_tableName);
            var keyParameter = command.CreateParameter();
            keyParameter.ParameterName = parameterName;
            keyParameter.DbType = _messageKey.DbType;
            keyParameter.Value = _messageKey.ParameterValue;
            command.Parameters.Add(keyParameter);
            var where = string.Format("WHERE ({0} {2} {1})", keyField, parameterName, compareOperator);
            where += AddFilter(command, " AND");
            command.CommandText = _database.GetReadQuery(cols, tableName, where, keyField, MessageList.MaxSize);
            return command;
        }


        /// <summary>
        /// Returns an empty string when filtering is off or no date column exists, so the query
        /// then has only the key condition. Otherwise both bounds are inclusive and typed from the
        /// date column's type.
        /// </summary>
        private string AddFilter(DbCommand command, string prefix)
        {
            string where = "";
            if (UseFilter)
            {
                var dateColumn = _columns.DateColumn;
                if (dateColumn != null)
                {
                    string column = _database.QuoteName(dateColumn.Name);
                    var fromParameterName = _database.GetParameterName(1);
                    var untilParameterName = _database.GetParameterName(2);
                    where = string.Format("{3} {0} >= {1} AND {0} <= {2}", column, fromParameterName, untilParameterName, prefix);
                    var fromParameter = command.CreateParameter();
                    fromParameter.ParameterName = fromParameterName;
                    fromParameter.DbType = dateColumn.Type.ToDbType();
                    fromParameter.Value = ReadFrom;
                    command.Parameters.Add(fromParameter);
                    var untilParameter = command.CreateParameter();
                    untilParameter.ParameterName = untilParameterName;
                    untilParameter.DbType = dateColumn.Type.ToDbType();
                    untilParameter.Value = ReadUntil;
                    command.Parameters.Add(untilParameter);
                }
            }
            return where;
        }

        #endregion

        #region private methods

        private void MonitorDatabase()
        {
            try
            {
                // The row count is taken once per thread run, capped at the message list's maximum
                // size, and serves only to scale the progress bar.
                var count = _countQuery.ExecuteScalar();
                if (count != null && MainForm != null)
                {
                    _initialMessageCount = Math.Min(Convert.ToDouble(count), MessageList.MaxSize);
                    MainForm.ShowProgressBar(string.Format(CultureInfo.CurrentCulture,
                        Resources.Resource.ReadingRecords, _initialMessageCount));
                }
            }
            catch (Exception ex)
            {
                // Without a count the rows are still read, only without a progress bar.
                Logger.Error(ex);
            }
            // The body runs at least once, and IsInitiated is set after the first pass whether or
            // not reading was enabled or succeeded.
            do
            {
                if (ReceiveMessages)
                    ReadDatabase();
                IsInitiated = true;
                Thread.Sleep(_refreshInterval);
            } while (!_terminateThread);
        }

        /// <summary>
        /// Reads the database table
        /// </summary>
        private void ReadDatabase()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var readMessages = 0;
            try
            {
                _cancelRead = false;
                var messages = new MessageBlock();            
                // The key parameter is refreshed from the message key before each pass, so each
                // pass starts after the last key read.
                _readQuery.Parameters[0].Value = _database.GetParameterValue(_messageKey);
                using (var rd = _readQuery.ExecuteReader())
                {
                    IComparable newKey = null;
                    var syncList = new SyncList();
                    var syncCount = 0;
                    // CancelRead on another thread sets _cancelRead, which ends this loop after
                    // the current row.
                    while (rd.Read() && !_cancelRead)
                    {
                        var msg = CreateLogMessage();
                        var values = new object[rd.FieldCount];
                        if (rd.GetValues(values) > 0)
                        {
                            var index = 0;

                            // Values are matched to columns by position, which holds because the
                            // select list was built from the same column order.
                            foreach (var column in _columns)
                            {
                                var value = values[index++];
                                column.Parse(value, msg, LoggingFramework);
                                if (column.IsKey && !(value is DBNull))
                                    msg.Key = (IComparable) value;
                            }
                            // A row without a key ends this pass; the rows after it are not read.
                            if (msg.Key == null)
                                break;
                            // Rows for which the stored message key reports equality are held back
                            // in syncList, and the first row with another key releases those
                            // beyond the previous sync count. Example: the last pass ended on key
                            // 42 seen 3 times, so _syncCount is 3. This pass returns 42 five times
                            // and then 43, so the fourth and fifth 42 rows are added before 43.
                            if (_messageKey.IsUnique)
                            {
                                messages.Add(msg);
                            }
                            else if (_messageKey.Equals(msg.Key))
                            {
                                syncList.Add(msg);
                            }
                            else
                            {
                                messages.AddRange(syncList.GetUnsynchronizedMessages(_syncCount));
                                messages.Add(msg);
                            }
                            // syncCount counts rows sharing the highest key seen in this pass; a
                            // higher key restarts it at 1, and it becomes _syncCount for the next
                            // pass.
                            if (MessageKey.AreKeysEqual(msg.Key, newKey))
                            {
                                syncCount++;
                            }
                            else if (msg.Key.CompareTo(newKey) > 0)
                            {
                                newKey = msg.Key;
                                syncCount = 1;
                            }
                            // Progress is reported every 1000 rows as a fraction of the initial
                            // count.
                            if ((++readMessages % 1000) == 0 && MainForm != null)
                                MainForm.UpdateProgress(1, 1, readMessages/_initialMessageCount);
                        }
                    }
                    rd.Close();
                    // When no keyed row was read, the key and sync count keep their old values, so
                    // the next pass repeats the same query.
                    if (newKey != null)
                    {
                        if (!_messageKey.IsUnique)
                        {
                            // Boundary rows still held in syncList are flushed here, again
                            // skipping the first _syncCount of them.
                            messages.AddRange(syncList.GetUnsynchronizedMessages(_syncCount));
                            _syncCount = syncCount;
                        }
                        // The highest key of this pass becomes the lower bound of the next query.
                        _messageKey.Value = newKey;
                    }
                    if (_cancelRead) // CancelRead called: Restore key to the last loaded message
                        _messageKey.Value = (IComparable) _lastMessageQuery.ExecuteScalar();
                }
                AddNewMessages(messages);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Error boxes appear for at most as many failures as there are columns; later
                // errors are only logged until Start resets the counter.
                if (_errorCount++ < _columns.Count) // Show no error messages if too many errors
                {
                    XtraMessageBox.Show(ex.Message, Resources.Resource.DatabaseReceiver,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            stopwatch.Stop();
            // Timing and memory are logged only for passes that read more than 1000 rows, and
            // GetTotalMemory(true) forces a collection first.
            if (readMessages > 1000)
            {
                Logger.Info("ReadDatabase read {0} messages in {1} ms", readMessages, stopwatch.ElapsedMilliseconds);
                Logger.Info("Memory after GC.Collect: {0} MB", GC.GetTotalMemory(true)/1048576);
            }
        }

        /// <summary>
        /// A key already set from the columns is kept; otherwise the first schema column that is
        /// configured, auto-increment and unique becomes the key. Without a key the read query has
        /// no lower bound to track, so Start fails with an exception.
        /// </summary>
        private void InitMessageKey()
        {
            if (_messageKey == null)
            {                
                foreach (DataColumn dataColumn in _database.GetTableSchema(_tableName))
                {
                    var column = _columns.Find(dataColumn.ColumnName);
                    if (column != null && dataColumn.AutoIncrement && dataColumn.Unique)
                    {
                        _messageKey = new MessageKey(dataColumn.ColumnName, dataColumn.DataType);
                        // The read loop takes each message's key from the column flagged as key.
                        column.IsKey = true;
                        break;
                    }
                }
            }
            if (_messageKey == null)
                throw new Log4ViewException("No message key found in database table {0}", _tableName);

            _messageKey.Init();
        }

        /// <summary>
        /// Maps a DbType to the CLR type used for its values: Currency becomes double, and Date and
        /// Time become DateTime. Any type not listed, such as DateTimeOffset or Xml, yields
        /// typeof(DBNull).
        /// </summary>
        internal static Type ConvertDbType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                    return typeof(string);
                case DbType.Binary:
                    return typeof(byte[]);
                case DbType.Object:
                    return typeof(object);
                case DbType.SByte:
                    return typeof(sbyte);
                case DbType.Byte:
                    return typeof(byte);
                case DbType.Boolean:
                    return typeof(Boolean);
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.Currency:
                    return typeof(double);
                case DbType.Double:
                    return typeof(double);
                case DbType.Single:
                    return typeof(Single);
                case DbType.Int16:
                    return typeof(Int16);
                case DbType.Int32:
                    return typeof(Int32);
                case DbType.Int64:
                    return typeof(Int64);
                case DbType.UInt16:
                    return typeof(UInt16);
                case DbType.UInt32:
                    return typeof(UInt32);
                case DbType.UInt64:
                    return typeof(UInt64);
                case DbType.Decimal:
                    return typeof(Decimal);
                case DbType.VarNumeric:
                    return typeof(Decimal);
                case DbType.Guid:
                    return typeof(Guid);
                case DbType.Date:
                    return typeof(DateTime);
                case DbType.Time:
                    return typeof(DateTime);
                case DbType.StringFixedLength:
                    return typeof(string);
                case DbType.AnsiString:
                    return typeof(string);
                case DbType.AnsiStringFixedLength:
                    return typeof(string);
                default:
                    return typeof(DBNull);
            }
        }

        #endregion

        #region overrides

        /// <summary>
        /// Only sets a flag; the monitoring thread checks it per row and restores the key
        /// afterwards.
        /// </summary>
        public override void CancelRead()
		{
			_cancelRead = true;
		}

        /// <summary>
        /// Setting _terminateThread lets the loop finish after its current sleep. Dispose waits at
        /// most MinRefreshInterval and aborts the thread if it is still alive, for instance while
        /// it sleeps through a longer refresh interval.
        /// </summary>
        public override void Dispose()
		{
			base.Dispose();
			_terminateThread = true;
			ReceiveMessages = false;
			if (_monitoringThread != null && _monitoringThread.IsAlive && !_monitoringThread.Join(MinRefreshInterval))
				_monitoringThread.Abort();
			_database.Close();
		}

		#endregion

		/// <summary>
		/// Holds rows whose key equals the stored message key until they can be split into
		/// already-delivered and new rows.
		/// </summary>
		private sealed class SyncList : List<LogMessage>
		{
			/// <summary>
			/// Returns the entries from index syncCount onward and clears the list. With Count at
			/// or below syncCount it returns nothing and keeps the entries. Example: five entries
			/// and syncCount 3 yield entries 3 and 4.
			/// </summary>
			internal IEnumerable<LogMessage> GetUnsynchronizedMessages(int syncCount)
			{
				IList<LogMessage> messages = new List<LogMessage>();
				if (Count > syncCount)
				{
					for (int i = 0; i < Count; i++)
					{
						if (i >= syncCount)
							messages.Add(this[i]);
					}
					Clear();
				}
				return messages;
			}
		}
	}
}
