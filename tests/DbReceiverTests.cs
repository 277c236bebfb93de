/*
 * Runs the database receiver end to end against a TestTable. Messages arrive through the
 * MessagesReceived event and are collected under a lock, because the event may fire on a thread
 * other than the test's. WaitFor polls until the expected count is reached and then waits one more
 * poll, so any repeated rows would show up. The class also serves as the main form's progress view
 * and records progress-bar captions, and it routes XtraMessageBox text into an error list, so
 * errors that would pop up become assertions. Other tests cover the factory's metadata and
 * defaults, importing configs from an NLog target and an older dataset format, data contract round
 * trips, key selection and start failures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using DevExpress.XtraEditors;
using Galmevex.Log4View;
using Galmevex.Log4View.App;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Db;
using Galmevex.Log4View.Message;
using Galmevex.Log4View.NLog;
using Galmevex.Log4View.Receiver;
using Xunit;

namespace Galmevex.Tests
{
    /// <summary>
    /// Disabling parallelization for this collection stops tests that share the database from
    /// running at once.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    [Collection("Database")]
    public class DbReceiverTests : IDisposable, IProgressView
    {
        /// <summary>
        /// Inserted times and expected times are built from this value.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0);
        private readonly List<LogMessage> _messages = new List<LogMessage>();
        private readonly List<string> _progress = new List<string>();
        private readonly List<string> _errors = new List<string>();
        private readonly TestTable _table = new TestTable();

        public DbReceiverTests()
        {
            // MainForm is static, so Dispose sets it back to null, and clears the box handler, so
            // neither reaches later tests.
            LogReceiver.MainForm = this;
            // Error boxes the receiver would show are recorded instead. Some tests assert that
            // this list stays empty.
            XtraMessageBox.ShowHandler = (text, caption) =>
            {
                lock (_errors) _errors.Add(text);
                return System.Windows.Forms.DialogResult.OK;
            };
        }

        public void Dispose()
        {
            _table.Dispose();
            LogReceiver.MainForm = null;
            XtraMessageBox.ShowHandler = null;
        }

        void IProgressView.ShowProgressBar(string text)
        {
            // Each call counts as one opened progress bar. The int-key test expects exactly one,
            // and the failed-count-query test expects none.
            _progress.Add(text);
        }

        void IProgressView.UpdateProgress(int step, int steps, double fraction)
        {
        }

        /// <summary>The factory as the host composes it.</summary>
        internal static IReceiverFactory Factory()
        {
            // GetExportedValue throws unless the assembly catalog holds exactly one
            // IReceiverFactory export.
            return new CompositionContainer(new AssemblyCatalog(typeof(DbReceiverFactory).Assembly)).GetExportedValue<IReceiverFactory>();
        }

        private ILogReceiver Start(ReceiverConfig config)
        {
            var receiver = Factory().CreateReceiver(config);
            // The handler is attached before Start, so the block from the first read is not
            // missed.
            receiver.MessagesReceived += (s, e) =>
            {
                lock (_messages) _messages.AddRange(e.Messages);
            };
            receiver.Start();
            return receiver;
        }

        private IList<LogMessage> WaitFor(int count)
        {
            // Polls up to 100 times, 100 ms apart (about ten seconds in all), and stops as soon as
            // the target count is reached.
            for (var i = 0; i < 100 && Count() < count; i++)
                Thread.Sleep(100);
            Thread.Sleep(700); // one more poll, which must bring nothing twice
            // Sorting by key gives a stable order however the rows were grouped into blocks.
            lock (_messages) return _messages.OrderBy(m => m.Key).ToList();
        }

        private int Count()
        {
            lock (_messages) return _messages.Count;
        }

        [Fact]
        public void Factory_GivesNameHelpBitmapsTypesAndNewDefinition()
        {
            var factory = Factory();
            Assert.Equal("Database Receiver", factory.Name);
            Assert.Equal("Database_Receiver.html", factory.HelpKeyword);
            Assert.Equal(16, factory.SmallBitmap.Width);
            Assert.Equal(128, factory.LargeBitmap.Height);
            // These two types are also the known types the data contract round trip below passes
            // to the serializer.
            Assert.Equal(new[] { typeof(DbReceiverConfig), typeof(DbColumnConfig) }, factory.ConfigType);
            var definition = (DbReceiverConfig)factory.CreateReceiverDefinition();
            // The expected defaults of a new definition.
            Assert.Equal(new object[] { "DB Receiver", 1000, true, "Galmevex.DbReceiver" },
                new object[] { definition.Name, definition.RefreshInterval, definition.ReadFromBeginning, definition.ReceiverTypeId });
        }

        [Fact]
        public void ReceiverConfigs_FromNLogTargetAndOldConfig_SurviveDataContract()
        {
            var factory = Factory();
            var nlog = new NLogFramework().CreateConfiguration(NLogFrameworkTests.Data("nlog.config"));
            // The file target gives null; only the db target turns into a database receiver
            // config.
            Assert.Null(factory.CreateReceiverConfig(new SourceConfig(), nlog.Appenders["file"]));
            var imported = (DbReceiverConfig)factory.CreateReceiverConfig(new SourceConfig { Name = "imported" }, nlog.Appenders["db"]);
            Assert.Equal(new object[] { "imported", "MySql.Data.MySqlClient", "Server=localhost;Database=logs;Uid=logview;Pwd=logview" },
                new object[] { imported.Name, imported.DatabaseProvider, imported.ConnectionString });
            // Columns come from the target's entries. Each one is a string text column, and none
            // of them is a key.
            Assert.Equal(new[] { "Date", "Level", "Logger", "Message", "Exception" }, imported.DbColumns.Select(c => c.Name));
            Assert.All(imported.DbColumns, c => Assert.Equal(new object[] { ParserType.Text, typeof(string), false }, new object[] { c.ParserType, (Type)c.Type, c.IsKey }));

            var old = new DsConfig();
            old.ReadXml(NLogFrameworkTests.Data("old-config.xml"));
            // From the older format, the second receiver gives null while the first converts, with
            // its int Id as the key.
            Assert.Null(factory.ConvertReceiverDefinition(old.Receivers.ElementAt(1), old));
            var converted = (DbReceiverConfig)factory.ConvertReceiverDefinition(old.Receivers.First(), old);
            Assert.Equal(new object[] { "LogTable", "Log", true }, new object[] { converted.Name, converted.DatabaseTable, converted.ReadFromBeginning });
            Assert.Equal(new[] { "Id:True:" + ParserType.Integer + ":Int32", "Date:False:" + ParserType.DateTime + ":DateTime", "Level:False:" + ParserType.Text + ":String" },
                converted.DbColumns.Take(3).Select(c => c.Name + ":" + c.IsKey + ":" + c.ParserType + ":" + ((Type)c.Type).Name));

            // Serializing through the base type, with factory.ConfigType as the known types,
            // checks that the derived config and every column field, including Type, survive the
            // round trip.
            var serializer = new DataContractSerializer(typeof(ReceiverConfig), factory.ConfigType);
            var stream = new MemoryStream();
            serializer.WriteObject(stream, converted);
            stream.Position = 0;
            var loaded = (DbReceiverConfig)serializer.ReadObject(stream);
            Assert.Equal(converted.Description, loaded.Description);
            Assert.Equal(converted.DbColumns.Select(c => c.Name + c.Pattern + c.ParserType + c.IsKey + (Type)c.Type),
                loaded.DbColumns.Select(c => c.Name + c.Pattern + c.ParserType + c.IsKey + (Type)c.Type));
        }

        [Fact]
        public void Receive_IntKey_ReadsAllRowsThenOnlyNewOnes()
        {
            _table.Insert(T0, "INFO", "first");
            _table.Insert(T0.AddSeconds(1), "ERROR", "second", "System.Exception: boom");
            using (Start(_table.Config()))
            {
                var first = WaitFor(2);
                // Key 1 is the first auto-increment id. Thread and logger come from the row
                // TestTable writes, and a row without an exception gives null.
                Assert.Equal(new object[] { 1, T0, "INFO", "main", "Test.Logger", "first", null },
                    new object[] { first[0].Key, first[0].Time.DateTime, first[0].Level, first[0].Thread, first[0].Logger, first[0].Message, first[0].Exception });
                Assert.Equal("System.Exception: boom", first[1].Exception);
                // The first read opens exactly one progress bar.
                Assert.Single(_progress);

                // A row added after the first read must arrive on a later poll without the first
                // two repeating, so the count is exactly three.
                _table.Insert(T0.AddSeconds(2), "WARN", "third");
                Assert.Equal(new[] { "first", "second", "third" }, WaitFor(3).Select(m => m.Message));
            }
            Assert.Empty(_errors);
        }

        [Fact]
        public void Receive_WhenCountQueryFails_ReadsWithoutProgress()
        {
            // The hyphen in the table name breaks the count query. Reading must still work, with
            // no progress bar and no error box.
            using (var table = new TestTable(prefix: "log-"))
            {
                table.Insert(T0, "INFO", "from a table whose name the count query does not quote");
                using (Start(table.Config()))
                    Assert.Single(WaitFor(1));
            }
            Assert.Empty(_progress);
            Assert.Empty(_errors);
        }

        [Fact]
        public void Receive_DateTimeKey_BringsRepeatedTimestampsOnce()
        {
            // Two rows share a timestamp, so a DateTime key cannot be unique.
            _table.Insert(T0, "INFO", "a");
            _table.Insert(T0.AddSeconds(1), "INFO", "b");
            _table.Insert(T0.AddSeconds(1), "INFO", "c");
            using (Start(_table.Config("Date")))
            {
                Assert.Equal(3, WaitFor(3).Count);
                // "d" has the same time as the last rows already read. It must still arrive once,
                // and "b" and "c" must not arrive again.
                _table.Insert(T0.AddSeconds(1), "INFO", "d");
                _table.Insert(T0.AddSeconds(2), "INFO", "e");
                // Rows with the same time may come in any order, so the messages are sorted.
                Assert.Equal(new[] { "a", "b", "c", "d", "e" }, WaitFor(5).Select(m => m.Message).OrderBy(m => m));
            }
        }

        [Fact]
        public void Receive_WithFilter_KeepsOnlyThatTimeRange()
        {
            for (var i = 0; i < 5; i++)
                _table.Insert(T0.AddMinutes(i), "INFO", "m" + i);
            var receiver = Factory().CreateReceiver(_table.Config());
            // Filter set before Start. Both bounds are inclusive, since m1 and m3 both come in
            // while m0 and m4 stay out.
            receiver.UseFilter = true;
            receiver.ReadFrom = T0.AddMinutes(1);
            receiver.ReadUntil = T0.AddMinutes(3);
            receiver.MessagesReceived += (s, e) =>
            {
                lock (_messages) _messages.AddRange(e.Messages);
            };
            using (receiver)
            {
                receiver.Start();
                Assert.Equal(new[] { "m1", "m2", "m3" }, WaitFor(3).Select(m => m.Message));
            }
        }

        [Fact]
        public void Receive_NLogPatterns_SplitsTextColumns()
        {
            _table.Insert(T0, "DEBUG", "2026-12-01 10:00:00 [worker] payload text");
            var config = _table.Config();
            // With NLog layouts, the Message column is split by its pattern into date, thread name
            // and message, and Level is read through its own pattern.
            config.LoggingFrameworkId = "NLog";
            config.DbColumns[2].Pattern = "${level}";
            // Applied to the inserted text, this pattern gives thread "worker" and message
            // "payload text".
            config.DbColumns[5].Pattern = "${date} [${threadname}] ${message}";
            using (Start(config))
            {
                var msg = WaitFor(1).Single();
                Assert.Equal(new object[] { "DEBUG", "worker", "payload text" }, new object[] { msg.Level, msg.Thread, msg.Message });
            }
        }

        [Fact]
        public void Start_WithoutKey_TakesAutoIncrementColumn_OrRefuses()
        {
            _table.Insert(T0, "INFO", "keyed by schema");
            // This config names no key column, so the receiver takes the table's auto-increment
            // Id, which gives key 1.
            var config = _table.Config("none");
            using (Start(config))
                Assert.Equal(1, WaitFor(1).Single().Key);

            // This table's Id is not auto-increment, so there is no column to key on and Start
            // throws.
            using (var noKey = new TestTable("Id INT NOT NULL, "))
            {
                var receiver = Factory().CreateReceiver(noKey.Config("none"));
                var ex = Assert.Throws<Log4ViewException>(() => receiver.Start());
                Assert.Equal("No message key found in database table " + noKey.Name, ex.Message);
            }
        }

        [Fact]
        public void Start_WithWrongPassword_FailsWithProvidersMessage()
        {
            var config = _table.Config();
            config.ConnectionString = config.ConnectionString.Replace("Pwd=logview", "Pwd=wrong");
            // ThrowsAny is used because the provider's own exception type comes through, carrying
            // the server's message.
            var ex = Assert.ThrowsAny<Exception>(() => Factory().CreateReceiver(config).Start());
            Assert.Contains("Access denied for user 'logview'", ex.Message);
        }

        [Fact]
        public void CancelAndDispose_StopReading()
        {
            _table.Insert(T0, "INFO", "before");
            var receiver = Start(_table.Config());
            WaitFor(1);
            // After cancel and dispose, a row inserted afterwards must not arrive during a wait
            // longer than one poll.
            receiver.CancelRead();
            receiver.Dispose();
            _table.Insert(T0.AddSeconds(1), "INFO", "after dispose");
            Thread.Sleep(1200);
            // WaitFor returns almost at once because one message is already there, then waits one
            // more poll.
            Assert.Equal(new[] { "before" }, WaitFor(1).Select(m => m.Message));
        }
    }
}
