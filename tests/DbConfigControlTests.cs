/*
 * Drives the database receiver's configuration page the way a user would. Each test starts with a
 * TestTable holding two rows five minutes apart, opens the page through the composed factory
 * inside a shown form, then reads or changes named child controls and checks the page state or the
 * configuration it writes. The test class is itself the IReceiverForm host, so the read-filter
 * properties it exposes are where the page puts the first and last message times. Dispose closes
 * the form, disposes the table and clears the static ExceptionMessageBox.ShowHandler, which one
 * test sets to capture an error instead of showing a modal box.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using Galmevex.Log4View;
using Galmevex.Log4View.Db;
using Galmevex.Log4View.Message;
using Galmevex.Log4View.Receiver;
using Microsoft.SqlServer.MessageBox;
using Xunit;

namespace Galmevex.Tests
{
    /// <summary>
    /// Putting these tests in the "Database" collection keeps them from running at the same time as
    /// DbReceiverTests, which also creates TestTable instances.
    /// </summary>
    [Collection("Database")]
    public class DbConfigControlTests : IDisposable, IReceiverForm
    {
        /// <summary>
        /// All inserted times and expected times are built from this value. For example, the row
        /// "last" is T0 plus five minutes.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0);
        private readonly TestTable _table = new TestTable();
        private readonly Form _form = new Form();
        private IReceiverControl _control;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with exactly these two
        /// rows in a fresh table.
        /// </summary>
        public DbConfigControlTests()
        {
            _table.Insert(T0, "INFO", "first");
            _table.Insert(T0.AddMinutes(5), "WARN", "last");
        }

        public void Dispose()
        {
            _form.Dispose();
            _table.Dispose();
            // The handler is static, so it is cleared here; otherwise the next test would still
            // capture errors instead of showing them.
            ExceptionMessageBox.ShowHandler = null;
        }

        /// <summary>
        /// The page reads UseReadFilter. When it is true, the page sets the start and end, as
        /// ReadFilter_ComesFromFirstAndLastTime shows.
        /// </summary>
        public bool UseReadFilter { get; set; }
        public DateTime ReadFilterStart { get; set; }
        public DateTime ReadFilterEnd { get; set; }

        void IReceiverForm.UpdateControls()
        {
        }

        /// <summary>The page in a form, as the receiver dialog shows it.</summary>
        private void Open(DbReceiverConfig config)
        {
            // Passing this makes the test object the page's host form.
            _control = DbReceiverTests.Factory().CreateReceiverControl(config, this);
            _form.Controls.Add((Control)_control);
            _form.Show();
            // Lets queued window messages run, so the work the page does on load is finished
            // before any assertion looks at the controls.
            Application.DoEvents();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches the whole control tree. Single fails the test if the name is missing or
            // appears more than once.
            return (T)((Control)_control).Controls.Find(name, true).Single();
        }

        private DBColumns Columns
        {
            // The grid's data source is the page's own column list, so edits made through this
            // property change what the page shows and later writes.
            get { return (DBColumns)Find<GridControl>("gdTableColumns").DataSource; }
        }

        [Fact]
        public void Load_ChecksConnection_AndListsProvidersAndTables()
        {
            Open(_table.Config());
            var status = Find<ComboBoxEdit>("cbConnectionStatus");
            // A working connection shows green "Ok" text with the status button disabled; in the
            // failure test, that same button is what shows the error.
            Assert.Equal(new object[] { "Connection status: Ok", System.Drawing.Color.Green, false },
                new object[] { status.Text, status.ForeColor, status.Properties.Buttons[0].Enabled });
            Assert.Contains(_table.Name, Find<ComboBoxEdit>("cbDatabaseTable").Properties.Items.Cast<string>());
            Assert.Contains("MySql.Data.MySqlClient", Find<ComboBoxEdit>("cbDatabaseProvider").Properties.Items.Cast<string>());
            Assert.True(_control.IsValid);
            // Loading the page must not count as a user change.
            Assert.False(_control.IsModified);
        }

        [Fact]
        public void Load_WithWrongPassword_ShowsFailureAndItsError()
        {
            var config = _table.Config();
            // Only the password differs from a working config, so the failure comes from the
            // server rejecting the login.
            config.ConnectionString = config.ConnectionString.Replace("Pwd=logview", "Pwd=wrong");
            Exception shown = null;
            // Captures the exception instead of opening a modal box, so the test can check what
            // pressing the status button shows.
            ExceptionMessageBox.ShowHandler = ex => shown = ex;
            Open(config);
            var status = Find<ComboBoxEdit>("cbConnectionStatus");
            Assert.Equal(new object[] { "Connection failed.", System.Drawing.Color.Red, false },
                new object[] { status.Text, status.ForeColor, Find<SimpleButton>("btnReadColumns").Enabled });
            status.PressButton(status.Properties.Buttons[0]);
            Assert.Contains("Access denied for user 'logview'", shown.Message);
        }

        [Fact]
        public void ReadColumns_MergesTableColumns_MovesKeyAndDeletesRows()
        {
            var config = _table.Config();
            // Starting with only Id and Message shows how reading the table's columns adds the
            // missing ones.
            config.DbColumns.RemoveAll(c => c.Name != "Id" && c.Name != "Message");
            Open(config);
            // The %m pattern set here must survive the merge, as the expected list shows. The
            // extra "Gone" column does not exist in the table and must disappear.
            Columns.Single(c => c.Name == "Message").Pattern = "%m";
            Columns.Add(new DBColumn("Gone", "", ParserType.Ignore, false, typeof(string)));
            Find<SimpleButton>("btnReadColumns").PerformClick();
            // Columns follow the table's order. Added columns get default patterns and parser
            // types, and Id stays the only key.
            Assert.Equal(new[] { "Id:True::" + ParserType.Ignore, "Date:False::" + ParserType.DateTime, "Level:False:%level:" + ParserType.Text,
                    "Thread:False:%thread:" + ParserType.Text, "Logger:False:%logger:" + ParserType.Text, "Message:False:%m:" + ParserType.Text,
                    "Exception:False::" + ParserType.Exception },
                Columns.Select(c => c.Name + ":" + c.IsKey + ":" + c.Pattern + ":" + c.ParserType));

            var view = Find<GridControl>("gdTableColumns").MainView;
            // Row 1 is Date. Toggling its check moves the key there from Id, and toggling it again
            // still leaves Date as the key, so the key cannot be unchecked away.
            view.ToggleCheck(1, 1);
            Assert.Equal("Date", Columns.KeyColumn.Name);
            Assert.Single(Columns, c => c.IsKey);
            view.ToggleCheck(1, 1);
            Assert.Equal("Date", Columns.KeyColumn.Name);

            view.FocusedRowHandle = 1;
            var grid = Find<GridControl>("gdTableColumns").Controls.OfType<DataGridView>().Single();
            // The protected OnKeyDown is invoked by reflection on the inner grid, the way a real
            // Delete key press would reach it.
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.DoesNotContain(Columns, c => c.Name == "Date");
            // Deleting the row of the current key column leaves the page invalid.
            Assert.False(_control.IsValid);
        }

        [Fact]
        public void ReadFilter_ComesFromFirstAndLastTime()
        {
            // Set before Open because the page fills the filter while it loads.
            UseReadFilter = true;
            Open(_table.Config());
            Assert.Equal(new[] { T0, T0.AddMinutes(5) }, new[] { ReadFilterStart, ReadFilterEnd });
        }

        [Fact]
        public void ReadingColumnsAndReadFilter_CloseTheirConnections()
        {
            UseReadFilter = true;
            // Opening the page and reading the columns twice must leave fewer than two extra
            // connections on the server, which shows each read closes what it opened.
            var before = _table.Connections();
            Open(_table.Config());
            Find<SimpleButton>("btnReadColumns").PerformClick();
            Find<SimpleButton>("btnReadColumns").PerformClick();
            Assert.True(_table.Connections() - before < 2);
        }

        [Fact]
        public void WriteConfiguration_WritesThePageBack_AndTheReceiverReadsWithIt()
        {
            var config = _table.Config();
            Open(config);
            Find<SpinEdit>("tbRefreshInterval").Value = 1500;
            // An empty table name makes the page invalid. Restoring the name comes before the
            // write.
            Find<ComboBoxEdit>("cbDatabaseTable").Text = "";
            Assert.False(_control.IsValid);
            Find<ComboBoxEdit>("cbDatabaseTable").Text = _table.Name;
            _control.WriteConfiguration();
            // Seven columns are written, all read from the table, along with the new refresh
            // interval.
            Assert.Equal(new object[] { 1500, _table.Name, "MySql.Data.MySqlClient", 7, false },
                new object[] { config.RefreshInterval, config.DatabaseTable, config.DatabaseProvider, config.DbColumns.Count, config.ReadFromBeginning });

            // The written config then drives a real receiver, which must deliver both rows within
            // five seconds.
            var received = new ManualResetEventSlim();
            MessageBlock block = null;
            using (var receiver = DbReceiverTests.Factory().CreateReceiver(config))
            {
                receiver.MessagesReceived += (s, e) => { block = e.Messages; received.Set(); };
                receiver.Start();
                Assert.True(received.Wait(5000));
            }
            // Delivery order is not asserted, so messages are sorted before comparing.
            Assert.Equal(new[] { "first", "last" }, block.Select(m => m.Message).OrderBy(m => m));
        }
    }
}
