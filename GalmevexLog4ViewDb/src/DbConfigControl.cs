/*
 * Edits the settings of a database log receiver in a DevExpress user control: the provider,
 * connection string, table, refresh interval and a grid that maps table columns to message fields,
 * with one key column. On load it copies the stored DbReceiverConfig into the editors and tests
 * the connection. It then lists the tables and reads the table schema into the grid. When the
 * owning form uses a read filter, it also queries the earliest and latest time values. The column
 * and read-filter steps skip their queries once the connection state is NotOk. Edits reach the
 * config only when WriteConfiguration copies the editor values and rebuilds the column list.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.MessageBox;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Db.Resources;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Message;
using Galmevex.Log4View.Receiver;
using Galmevex.Log4View.Utils;

namespace Galmevex.Log4View.Db
{
    /// <summary>
    /// Configuration control of the database receiver.
    /// </summary>
    class DbConfigControl : DevExpress.XtraEditors.XtraUserControl, IReceiverControl
    {
        private static readonly Utils.Logging.ILogger Logger = Utils.Logging.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Grid data source for the column mappings, built from the config's column list.
        /// FillColumns and SetNewKeyRow change it, the key and date lookups read it, and
        /// UpdateDbParameters copies it back into the config.
        /// </summary>
        private readonly DBColumns _dbColumns;
        private readonly DbReceiverConfig _receiverConfig;

        // Can be null!
        private readonly IReceiverForm _receiverForm;

        /// <summary>
        /// Drives the status combo's text, color and button states through the ConnectionState
        /// setter. It starts as Unknown, which FetchColumnsFromDB and GetReadFilterValues let
        /// through just like Ok.
        /// </summary>
        private DbConnectionState _connectionState = DbConnectionState.Unknown;
        /// <summary>
        /// Replaced by each connection test with the result's LastError or the caught exception;
        /// clicking the status combo shows it when it is not null.
        /// </summary>
        private Exception _lastConnectionError;       

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.ComboBoxEdit cbConnectionStatus;
        private DevExpress.XtraGrid.GridControl gdTableColumns;
        private DevExpress.XtraGrid.Views.Grid.GridView gvTableColumns;
        private DevExpress.XtraGrid.Columns.GridColumn gcName;
        private DevExpress.XtraGrid.Columns.GridColumn gcKey;
        private DevExpress.XtraGrid.Columns.GridColumn gcParserType;
        private DevExpress.XtraGrid.Columns.GridColumn gcPattern;
        private DevExpress.XtraEditors.SimpleButton btnCheckConnection;
        private DevExpress.XtraEditors.ComboBoxEdit cbDatabaseProvider;
        private DevExpress.XtraEditors.LabelControl lblFileOrHostName;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.ComboBoxEdit tbConnectionString;
        private DevExpress.XtraEditors.SimpleButton btnReadColumns;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraEditors.ComboBoxEdit cbDatabaseTable;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private System.Windows.Forms.HelpProvider helpProvider;
        /// <summary>
        /// The designer limits this editor to 500 through 1000000 in steps of 500, and
        /// WriteConfiguration stores the value as an int.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit tbRefreshInterval;

        /// <summary>
        /// Builds only the designer layout; the config, form and column list stay null, so loading
        /// and writing configuration need the other constructor.
        /// </summary>
        public DbConfigControl()
        {
            InitializeComponent();
        }

        public DbConfigControl(DbReceiverConfig config, IReceiverForm receiverForm)
        {
            InitializeComponent();
            FillProviderComboBox();

            _receiverConfig = config;
            _receiverForm = receiverForm;
            // Grid edits stay in this collection until WriteConfiguration calls
            // UpdateDbParameters.
            _dbColumns = new DBColumns(_receiverConfig.DbColumns);
        }

        /// <summary>
        /// On load values.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DbConfigControlLoad(object sender, EventArgs e)
        {
            // Set the control values according to the current configuration
            cbDatabaseProvider.Text = _receiverConfig.DatabaseProvider;
            // Setting this text raises tbConnectionString_TextChanged, which clears the table list
            // and can replace the provider just set when the string has a Provider entry, so the
            // provider is set first.
            tbConnectionString.Text = _receiverConfig.ConnectionString;
            cbDatabaseTable.Text = _receiverConfig.DatabaseTable;
            tbRefreshInterval.Value = _receiverConfig.RefreshInterval;

            gdTableColumns.DataSource = _dbColumns;
            Cursor = Cursors.WaitCursor;
            ConnectionState = DbConnectionState.Unknown;
            // The connection test runs before the fills because FetchColumnsFromDB and
            // GetReadFilterValues skip their queries when the state is NotOk; FillTableComboBox
            // only needs a non-empty connection string.
            CheckConnection();
            FillTableComboBox();
            FillColumns();
            // Runs after FillColumns because it needs the key and date columns from the grid
            // collection.
            GetReadFilterValues();
            // Cleared only after every fill step above, which change editor texts and the column
            // list.
            IsModified = false;
            helpProvider.HelpNamespace = Properties.Resources.HelpPath;

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Read configuration.
        /// </summary>
        public ReceiverConfig ReceiverConfig
        {
            // Returns the same object that WriteConfiguration updates; editor values are not in it
            // before that call.
            get { return _receiverConfig; }
        }

        /// <summary>
        /// Write configuration.
        /// </summary>
        public void WriteConfiguration()
        {
            _receiverConfig.ConnectionString = tbConnectionString.Text;
            _receiverConfig.DatabaseProvider = cbDatabaseProvider.Text;
            _receiverConfig.DatabaseTable = cbDatabaseTable.Text;
            // Parser type and read-from-beginning are fixed for this receiver, whatever the config
            // held before.
            _receiverConfig.ParserType = ParserType.Db;
            _receiverConfig.ReadFromBeginning = false;
            // Convert.ToInt32 rounds the decimal spin value to the nearest whole number, with
            // halves going to the even neighbour.
            _receiverConfig.RefreshInterval = Convert.ToInt32(tbRefreshInterval.Value);

            // Column mappings are rebuilt last, from the grid collection.
            UpdateDbParameters();
        }

        /// <inheritdoc />
        public bool ReadFilterEnabled
        {
            get
            {
                return true;
            }
        }

        /// <inheritdoc />
        public bool IsModified { get; private set; }

        /// <inheritdoc />
        public bool IsValid
        {
            // Requires a connection string, a table name and a key column; a failed connection
            // test alone does not make the settings invalid.
            get { return tbConnectionString.Text != string.Empty &&  cbDatabaseTable.Text != string.Empty && IsKeySelected; }
        }

        /// <inheritdoc />
        public void UpdateControls(bool calledFromReceiverForm = false)
        {  // Caller was Receiver Form
            // Skipped when the receiver form is the caller, so an update started by the form is
            // not sent back to it.
            if (!calledFromReceiverForm)
            {
                _receiverForm.UpdateControls();
            }
        }

        private void UpdateDbParameters()
        {
            // The stored list is cleared and rebuilt, so rows deleted in the grid disappear from
            // the config and the order follows the grid collection.
            _receiverConfig.DbColumns.Clear();
            foreach (var col in _dbColumns)
            {
                // Each column's CLR type is wrapped in a SerializableType for the stored entry.
                _receiverConfig.DbColumns.Add(new DbColumnConfig
                    {
                        Pattern = col.Pattern, 
                        Name = col.Name,
                        ParserType = col.ParserType, 
                        Type = new SerializableType(col.Type), 
                        IsKey = col.IsKey
                    });
            }
        }

        /// <summary>
        /// Sets the status combo's text and color for each state. Ok enables the read-columns
        /// button and the table combo's second button, and NotOk disables both. Unknown leaves
        /// those two buttons as they were.
        /// </summary>
        private DbConnectionState ConnectionState
        {
            set
            {
                _connectionState = value;
                switch (_connectionState)
                {
                    case DbConnectionState.Unknown:
                        cbConnectionStatus.Text = Resource.DbConnectionUnknown;
                        cbConnectionStatus.ForeColor = System.Drawing.Color.Gray;
                        break;
                    case DbConnectionState.Ok:
                        cbConnectionStatus.Text = Resource.DbConnectionOk;
                        cbConnectionStatus.ForeColor = System.Drawing.Color.Green;
                        btnReadColumns.Enabled = true;
                        cbDatabaseTable.Properties.Buttons[1].Enabled = true;
                        break;
                    case DbConnectionState.NotOk:
                        cbConnectionStatus.Text = Resource.DbConnectionFailed;
                        cbConnectionStatus.ForeColor = System.Drawing.Color.Red;
                        btnReadColumns.Enabled = false;
                        cbDatabaseTable.Properties.Buttons[1].Enabled = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Is at least one column selected as the key ?
        /// </summary>
        private bool IsKeySelected
        {
            // Any is false on an empty collection, so a table with no columns never counts as
            // having a key.
            get { return _dbColumns.Any(col => col.IsKey); }
        }

        private void CheckConnection()
        {
            // With an empty connection string no test runs, but the form is still asked to update
            // below.
            if (tbConnectionString.Text.Length > 0)
            {
                try
                {
                    Cursor = Cursors.WaitCursor;
                    ConnectionState = DbConnectionState.Unknown;
                    var db = new Database(cbDatabaseProvider.Text, tbConnectionString.Text);
                    var connectionResult = db.TestConnection();
                    ConnectionState = connectionResult.Result ? DbConnectionState.Ok : DbConnectionState.NotOk;
                    // The status combo's first button is enabled only after a failure. The click
                    // handler on the combo then shows _lastConnectionError.
                    cbConnectionStatus.Properties.Buttons[0].Enabled = !connectionResult.Result;
                    _lastConnectionError = connectionResult.LastError;
                }
                catch (Exception e)
                {
                    _lastConnectionError = e;
                    cbConnectionStatus.Properties.Buttons[0].Enabled = true;
                    Logger.Error("Exception in TestConnection", e);
                    ConnectionState = DbConnectionState.NotOk;
                    // A dialog appears only when the test throws; a test that returns false only
                    // changes the status display.
                    DevExpress.XtraEditors.XtraMessageBox.Show(e.Message, Resource.DbConnectionFailed, 
                                                               MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Reached after both the success and the exception path, so the wait cursor is
                // always reset.
                Cursor = Cursors.Default;
            }

            _receiverForm.UpdateControls();
        }

        private void tbConnectionString_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // DataLinks is the OLE DB Data Link COM object, created and called late-bound through
            // reflection; PromptNew opens its dialog.
            var links = Type.GetTypeFromProgID("DataLinks");
            var link = Activator.CreateInstance(links);
            object conn = links.InvokeMember("PromptNew", System.Reflection.BindingFlags.InvokeMethod, null, link, null);
            // When PromptNew yields null, the connection string and state stay unchanged.
            if (conn != null)
            {
                // Setting the text raises TextChanged, which resets the state to Unknown, so the
                // explicit check afterwards sets the real state.
                string connString = (string)conn.GetType().InvokeMember("ConnectionString", System.Reflection.BindingFlags.GetProperty, null, conn, new object[] { });
                tbConnectionString.Text = connString;
                CheckConnection();
            }
        }

        private void tbConnectionString_TextChanged(object sender, EventArgs e)
        {
            // RefreshProvider may change the provider text, which also runs
            // cbDatabaseProvider_TextChanged.
            RefreshProvider(tbConnectionString.Text);
            // The table list came from the old connection and is cleared, but the typed table name
            // is kept.
            cbDatabaseTable.Properties.Items.Clear();
            ConnectionState = DbConnectionState.Unknown;
            _receiverForm.UpdateControls();
        }

        private void cbDatabaseProvider_TextChanged(object sender, EventArgs e)
        {
            cbDatabaseTable.Properties.Items.Clear();
            ConnectionState = DbConnectionState.Unknown;
            _receiverForm.UpdateControls();
        }

        private void btnCheckConnection_Click(object sender, EventArgs e)
        {
            CheckConnection();
        }
        
        private void cbConnectionStatus_Properties_Click(object sender, EventArgs e)
        {
            // Does nothing until a connection test has recorded an error.
            if (_lastConnectionError != null)
            {
                var box = new ExceptionMessageBox(_lastConnectionError, ExceptionMessageBoxButtons.OK, ExceptionMessageBoxSymbol.Warning);
                box.Show(this);
            }
        }

        private void cbDatabaseTable_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // Only an OK-kind button reloads the table list; other buttons of the combo do nothing
            // here.
            if (e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.OK)
            {
                FillTableComboBox();
            }
        }

        private void FillProviderComboBox()
        {
            cbDatabaseProvider.Properties.Items.Clear();
            // Lists each provider's InvariantName, the same text later passed to Database as the
            // provider.
            foreach (DbProvider dbProvider in DbProvider.Classes)
            {
                cbDatabaseProvider.Properties.Items.Add(dbProvider.InvariantName);
            }
        }

        private void FillTableComboBox()
        {
            // Remembered so that a reload keeps a table the user already chose.
            string currentTable = cbDatabaseTable.Text;
            if (!String.IsNullOrEmpty(tbConnectionString.Text))
            {
                try
                {
                    using var db = new Database(cbDatabaseProvider.Text, tbConnectionString.Text);
                    db.Open();
                    var tables = db.GetTables();
                    // The list is cleared only after GetTables returns, so a failed query keeps
                    // the previous entries.
                    cbDatabaseTable.Properties.Items.Clear();
                    cbDatabaseTable.Properties.Items.AddRange(tables);
                    // For example, tables Log and Audit with an empty table text select Log, while
                    // a table text of Audit stays as typed.
                    if (tables.Count > 0 && currentTable == string.Empty)
                        cbDatabaseTable.Text = tables[0];
                    // With more than 100 tables the drop-down shows 20 rows at a time.
                    if (tables.Count > 100)
                        cbDatabaseTable.Properties.DropDownRows = 20;
                    db.Close();
                }
                catch (Exception ex)
                {
                    // Failures are only logged as warnings; no dialog is shown and the table text
                    // is unchanged.
                    Logger.Warn("Exception at FillTableComboBox", ex);
                }
            }
        }

        private void btnReadColumns_Click(object sender, EventArgs e)
        {
            FillColumns();
            _receiverForm.UpdateControls();
        }
      
        private System.Collections.Generic.IEnumerable<DBColumn> FetchColumnsFromDB()
        {
            // Returns null for NotOk or an empty table name; Unknown still goes on. Exceptions
            // from opening or reading the schema are not caught here and reach the caller.
            if (_connectionState == DbConnectionState.NotOk || cbDatabaseTable.Text.Length == 0)
            {
                return null;
            }

            using var db = new Database(cbDatabaseProvider.Text, tbConnectionString.Text);
            db.Open();
            var schema = db.GetTableSchema(cbDatabaseTable.Text);
            if(schema == null)
            {
                return null;
            }
            var dbColumns = new System.Collections.Generic.List<DBColumn>();

            foreach (DataColumn col in schema)
            {
                var dbColumn = new DBColumn(col);
                // A column with no matching field keeps the parser type and pattern that the
                // DBColumn constructor gave it.
                var field = MessageFields.FindMatching(col.ColumnName);
                if (field != null)
                {
                    // Time and Date columns get the DateTime parser and Exception gets its own
                    // parser. Every other matched field gets the Text parser with a pattern. For
                    // example, a column matched to Level gets Text with "%level".
                    switch (field.Name)
                    {
                        case "Time":
                        case "Date":
                            dbColumn.ParserType = ParserType.DateTime;                            
                            break;
                        case "Exception":
                            dbColumn.ParserType = ParserType.Exception;                            
                            break;
                        case "Level":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%level";                            
                            break;
                        case "Thread":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%thread";                            
                            break;
                        case "Logger":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%logger";                            
                            break;
                        case "Message":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%message";
                            break;
                        case "Domain":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%appdomain";
                            break;
                        case "User":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%username";
                            break;
                        case "Host":
                            dbColumn.ParserType = ParserType.Text;
                            // The host name is read through the log4net HostName property pattern
                            // rather than a plain conversion name.
                            dbColumn.Pattern = "%property{log4net:HostName}";
                            break;
                        case "Class":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%class";
                            break;
                        case "Method":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%method";
                            break;
                        case "File":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%file";
                            break;
                        case "Line":
                            dbColumn.ParserType = ParserType.Text;
                            dbColumn.Pattern = "%line";
                            break;
                    }
                }
                dbColumns.Add(dbColumn);
            }
            return dbColumns;
        }
        
        private void FillColumns()
        {
            var columns = FetchColumnsFromDB();
            if (columns != null)
            {
                // A snapshot of the current rows is taken before clearing, so rows the user has
                // edited can be reused.
                var oldColumns = new System.Collections.Generic.List<DBColumn>(_dbColumns);
                // An existing key column wins; only when there is none does the first fetched
                // column flagged IsKey become the key.
                var key = _dbColumns.KeyColumn;

                _dbColumns.Clear();
                foreach (var col in columns)
                {
                    if(col.IsKey && key == null)
                    {
                        key = col;
                    }

                    // Looks up a previous row equal to the fetched column, using DBColumn's own
                    // equality.
                    var index = oldColumns.IndexOf(col);
                    if (index > -1)
                    {
                        var oldCol = oldColumns[index];
                        // Example: with old key Id and fetched Id, Time, Msg that all existed
                        // before, Id keeps IsKey true and Time and Msg are set false, each keeping
                        // its edited parser type and pattern.
                        oldCol.IsKey = key != null && key.Name == col.Name;
                        _dbColumns.Add(oldCol);
                    }
                    else
                    {
                        // Columns not seen before are added as fetched, and old rows absent from
                        // the new schema are dropped.
                        _dbColumns.Add(col);
                    }
                }
            }
            
            // Refreshes the view even when nothing was fetched and the collection is unchanged.
            gvTableColumns.RefreshData();
        }

        private void gvTableColumns_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Deleting the key row leaves no key, so IsValid is false until another row is
                // checked.
                gvTableColumns.DeleteRow(gvTableColumns.FocusedRowHandle);
            }
        }

        /// <summary>
        /// Prevents the key check box from being unchecked directly.
        /// The key changes when another row is checked, which is handled in the CellValueChanging event.
        /// </summary>
        private void repositoryItemCheckEdit1_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if((bool)e.NewValue == false)
            {
                // Cancelling an uncheck keeps the key column that IsValid requires; the only way
                // to move the key is to check another row.
                e.Cancel = true;
            }
        }

        private void GvTableColumnsCellValueChanging(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Only edits in the key column are handled, and SetNewKeyRow makes the edited row the
            // single key.
            if (e.Column == gcKey)
            {
                SetNewKeyRow(e.RowHandle);
            }
        }

        private void GvTableColumnsCustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column == gcKey)
            {
                var column = (DBColumn)gvTableColumns.GetRow(e.RowHandle);
                // Setting Handled skips the default drawing, so the check box is not drawn for
                // rows without a row object or whose Type is not a valid key type.
                e.Handled = column == null || !MessageKey.IsValidKeyType(column.Type);
            }
        }

        private void SetNewKeyRow(int rowHandle)
        {
            // set the old key to false
            var currentKeyColumn = (DBColumn)gvTableColumns.GetRow(rowHandle);

            foreach (DBColumn column in _dbColumns)
            {
                // Every column is reset so that only the edited row's object stays the key; if
                // GetRow gives null, no column keeps the key.
                column.IsKey = (column == currentKeyColumn);
            }

            gvTableColumns.RefreshData();
            // Called with the default false argument, so it forwards to the receiver form.
            UpdateControls();
        }

        private void RefreshProvider(string connString)
        {
            // Example: "Provider=SQLOLEDB;Data Source=." disables the provider combo and sets its
            // text to SQLOLEDB, which then raises cbDatabaseProvider_TextChanged.
            var connectionString = new Utils.ConnectionString(connString);
            if (connectionString.ContainsKey("Provider"))
            {
                cbDatabaseProvider.Enabled = false;
                cbDatabaseProvider.Text = connectionString["Provider"];
            }
            else
            {
                // Without a Provider entry the combo is editable again and keeps its current text.
                cbDatabaseProvider.Enabled = true;
            }

            _receiverForm.UpdateControls();
        }

        private void GetReadFilterValues()
        {
            // Runs only when the receiver form uses the read filter, and needs a usable
            // connection, a table name, a key column and a date column.
            if (_receiverForm.UseReadFilter)
            {
                try
                {
                    if (_connectionState != DbConnectionState.NotOk && cbDatabaseTable.Text.Length > 0)
                    {
                        using var db = new Database(cbDatabaseProvider.Text, tbConnectionString.Text);
                        db.Open();

                        var table = cbDatabaseTable.Text;
                        var keyColumn = _dbColumns.KeyColumn;
                        var dateColumn = _dbColumns.DateColumn;

                        if (dateColumn != null && keyColumn != null)
                        {
                            var framework = LoggingFrameworks.Get(_receiverConfig.LoggingFrameworkId);
                            // The quoted date column is sorted ascending for the filter start and
                            // descending for the filter end; each query's scalar result is parsed
                            // as a message time.
                            var key = db.QuoteName(dateColumn.Name);
                            var command = db.GetKeyQuery(key, table, "ASC");
                            _receiverForm.ReadFilterStart = GetMessageTime(command, dateColumn, framework);
                            command = db.GetKeyQuery(key, table, "DESC");
                            _receiverForm.ReadFilterEnd = GetMessageTime(command, dateColumn, framework);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception while reading extended read filter values from database", ex);
                    // When an exception occurs, the extended filter is no longer available for this session
                    _receiverForm.UseReadFilter = false;
                }
            }
        }

        private static DateTime GetMessageTime(DbCommand command, DBColumn column, ILoggingFramework loggingFramework)
        {
            // ExecuteScalar returns the first column of the first row, or null when the table is
            // empty. That value is parsed into a fresh message with the column's own rules and the
            // given logging framework.
            object messageKey = command.ExecuteScalar();
            var message = new LogMessage(null);
            column.Parse(messageKey, message, loggingFramework);

            return message.Time.DateTime;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer's component container is disposed here; the Database objects are
            // disposed where they are opened.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout, which also attaches every event handler of this control, including Load
        /// and the grid's drawing, editing and key events. A renamed handler must be changed here
        /// too.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DbConfigControl));
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.cbConnectionStatus = new DevExpress.XtraEditors.ComboBoxEdit();
            this.gdTableColumns = new DevExpress.XtraGrid.GridControl();
            this.gvTableColumns = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcKey = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcParserType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcPattern = new DevExpress.XtraGrid.Columns.GridColumn();
            this.btnCheckConnection = new DevExpress.XtraEditors.SimpleButton();
            this.cbDatabaseProvider = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblFileOrHostName = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.tbConnectionString = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btnReadColumns = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.cbDatabaseTable = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.tbRefreshInterval = new DevExpress.XtraEditors.SpinEdit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbConnectionStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gdTableColumns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvTableColumns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabaseProvider.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbConnectionString.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabaseTable.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbRefreshInterval.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // repositoryItemCheckEdit1
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit1, "repositoryItemCheckEdit1");
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.repositoryItemCheckEdit1_EditValueChanging);
            // 
            // cbConnectionStatus
            // 
            resources.ApplyResources(this.cbConnectionStatus, "cbConnectionStatus");
            this.helpProvider.SetHelpKeyword(this.cbConnectionStatus, resources.GetString("cbConnectionStatus.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.cbConnectionStatus, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cbConnectionStatus.HelpNavigator"))));
            this.cbConnectionStatus.Name = "cbConnectionStatus";
            this.cbConnectionStatus.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cbConnectionStatus.Properties.Buttons"))), resources.GetString("cbConnectionStatus.Properties.Buttons1"), ((int)(resources.GetObject("cbConnectionStatus.Properties.Buttons2"))), ((bool)(resources.GetObject("cbConnectionStatus.Properties.Buttons3"))), ((bool)(resources.GetObject("cbConnectionStatus.Properties.Buttons4"))), ((bool)(resources.GetObject("cbConnectionStatus.Properties.Buttons5"))), ((DevExpress.XtraEditors.ImageLocation)(resources.GetObject("cbConnectionStatus.Properties.Buttons6"))), ((System.Drawing.Image)(resources.GetObject("cbConnectionStatus.Properties.Buttons7"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, resources.GetString("cbConnectionStatus.Properties.Buttons8"), resources.GetObject("cbConnectionStatus.Properties.Buttons9"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("cbConnectionStatus.Properties.Buttons10"))), ((bool)(resources.GetObject("cbConnectionStatus.Properties.Buttons11"))))});
            this.cbConnectionStatus.Properties.Click += new System.EventHandler(this.cbConnectionStatus_Properties_Click);
            this.helpProvider.SetShowHelp(this.cbConnectionStatus, ((bool)(resources.GetObject("cbConnectionStatus.ShowHelp"))));
            // 
            // gdTableColumns
            // 
            resources.ApplyResources(this.gdTableColumns, "gdTableColumns");
            this.gdTableColumns.EmbeddedNavigator.Margin = ((System.Windows.Forms.Padding)(resources.GetObject("gdTableColumns.EmbeddedNavigator.Margin")));
            this.helpProvider.SetHelpKeyword(this.gdTableColumns, resources.GetString("gdTableColumns.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.gdTableColumns, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("gdTableColumns.HelpNavigator"))));
            this.gdTableColumns.MainView = this.gvTableColumns;
            this.gdTableColumns.Name = "gdTableColumns";
            this.helpProvider.SetShowHelp(this.gdTableColumns, ((bool)(resources.GetObject("gdTableColumns.ShowHelp"))));
            this.gdTableColumns.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvTableColumns});
            // 
            // gvTableColumns
            // 
            this.gvTableColumns.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcName,
            this.gcKey,
            this.gcParserType,
            this.gcPattern});
            this.gvTableColumns.GridControl = this.gdTableColumns;
            this.gvTableColumns.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            resources.ApplyResources(this.gvTableColumns, "gvTableColumns");
            this.gvTableColumns.Name = "gvTableColumns";
            this.gvTableColumns.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            this.gvTableColumns.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            this.gvTableColumns.OptionsDetail.AllowZoomDetail = false;
            this.gvTableColumns.OptionsDetail.SmartDetailExpand = false;
            this.gvTableColumns.OptionsMenu.EnableColumnMenu = false;
            this.gvTableColumns.OptionsMenu.EnableFooterMenu = false;
            this.gvTableColumns.OptionsMenu.EnableGroupPanelMenu = false;
            this.gvTableColumns.OptionsMenu.ShowGroupSortSummaryItems = false;
            this.gvTableColumns.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            this.gvTableColumns.OptionsView.RowAutoHeight = true;
            this.gvTableColumns.OptionsView.ShowGroupPanel = false;
            this.gvTableColumns.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.GvTableColumnsCustomDrawCell);
            this.gvTableColumns.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.GvTableColumnsCellValueChanging);
            this.gvTableColumns.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gvTableColumns_KeyDown);
            // 
            // gcName
            // 
            resources.ApplyResources(this.gcName, "gcName");
            this.gcName.FieldName = "Name";
            this.gcName.Name = "gcName";
            // 
            // gcKey
            // 
            resources.ApplyResources(this.gcKey, "gcKey");
            this.gcKey.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gcKey.FieldName = "IsKey";
            this.gcKey.Name = "gcKey";
            // 
            // gcParserType
            // 
            resources.ApplyResources(this.gcParserType, "gcParserType");
            this.gcParserType.FieldName = "ParserType";
            this.gcParserType.Name = "gcParserType";
            // 
            // gcPattern
            // 
            resources.ApplyResources(this.gcPattern, "gcPattern");
            this.gcPattern.FieldName = "Pattern";
            this.gcPattern.Name = "gcPattern";
            // 
            // btnCheckConnection
            // 
            resources.ApplyResources(this.btnCheckConnection, "btnCheckConnection");
            this.helpProvider.SetHelpKeyword(this.btnCheckConnection, resources.GetString("btnCheckConnection.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnCheckConnection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnCheckConnection.HelpNavigator"))));
            this.btnCheckConnection.Name = "btnCheckConnection";
            this.helpProvider.SetShowHelp(this.btnCheckConnection, ((bool)(resources.GetObject("btnCheckConnection.ShowHelp"))));
            this.btnCheckConnection.Click += new System.EventHandler(this.btnCheckConnection_Click);
            // 
            // cbDatabaseProvider
            // 
            resources.ApplyResources(this.cbDatabaseProvider, "cbDatabaseProvider");
            this.helpProvider.SetHelpKeyword(this.cbDatabaseProvider, resources.GetString("cbDatabaseProvider.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.cbDatabaseProvider, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cbDatabaseProvider.HelpNavigator"))));
            this.cbDatabaseProvider.Name = "cbDatabaseProvider";
            this.cbDatabaseProvider.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cbDatabaseProvider.Properties.Buttons"))))});
            this.helpProvider.SetShowHelp(this.cbDatabaseProvider, ((bool)(resources.GetObject("cbDatabaseProvider.ShowHelp"))));
            this.cbDatabaseProvider.TextChanged += new System.EventHandler(this.cbDatabaseProvider_TextChanged);
            // 
            // lblFileOrHostName
            // 
            this.helpProvider.SetHelpKeyword(this.lblFileOrHostName, resources.GetString("lblFileOrHostName.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblFileOrHostName, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblFileOrHostName.HelpNavigator"))));
            resources.ApplyResources(this.lblFileOrHostName, "lblFileOrHostName");
            this.lblFileOrHostName.Name = "lblFileOrHostName";
            this.helpProvider.SetShowHelp(this.lblFileOrHostName, ((bool)(resources.GetObject("lblFileOrHostName.ShowHelp"))));
            // 
            // labelControl6
            // 
            this.helpProvider.SetHelpKeyword(this.labelControl6, resources.GetString("labelControl6.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelControl6, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelControl6.HelpNavigator"))));
            resources.ApplyResources(this.labelControl6, "labelControl6");
            this.labelControl6.Name = "labelControl6";
            this.helpProvider.SetShowHelp(this.labelControl6, ((bool)(resources.GetObject("labelControl6.ShowHelp"))));
            // 
            // tbConnectionString
            // 
            resources.ApplyResources(this.tbConnectionString, "tbConnectionString");
            this.helpProvider.SetHelpKeyword(this.tbConnectionString, resources.GetString("tbConnectionString.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tbConnectionString, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tbConnectionString.HelpNavigator"))));
            this.tbConnectionString.Name = "tbConnectionString";
            this.tbConnectionString.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.tbConnectionString.Properties.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.tbConnectionString_ButtonPressed);
            this.helpProvider.SetShowHelp(this.tbConnectionString, ((bool)(resources.GetObject("tbConnectionString.ShowHelp"))));
            this.tbConnectionString.TextChanged += new System.EventHandler(this.tbConnectionString_TextChanged);
            // 
            // btnReadColumns
            // 
            resources.ApplyResources(this.btnReadColumns, "btnReadColumns");
            this.helpProvider.SetHelpKeyword(this.btnReadColumns, resources.GetString("btnReadColumns.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.btnReadColumns, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("btnReadColumns.HelpNavigator"))));
            this.btnReadColumns.Name = "btnReadColumns";
            this.helpProvider.SetShowHelp(this.btnReadColumns, ((bool)(resources.GetObject("btnReadColumns.ShowHelp"))));
            this.btnReadColumns.Click += new System.EventHandler(this.btnReadColumns_Click);
            // 
            // labelControl4
            // 
            this.helpProvider.SetHelpKeyword(this.labelControl4, resources.GetString("labelControl4.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelControl4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelControl4.HelpNavigator"))));
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Name = "labelControl4";
            this.helpProvider.SetShowHelp(this.labelControl4, ((bool)(resources.GetObject("labelControl4.ShowHelp"))));
            // 
            // labelControl5
            // 
            this.helpProvider.SetHelpKeyword(this.labelControl5, resources.GetString("labelControl5.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelControl5, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelControl5.HelpNavigator"))));
            resources.ApplyResources(this.labelControl5, "labelControl5");
            this.labelControl5.Name = "labelControl5";
            this.helpProvider.SetShowHelp(this.labelControl5, ((bool)(resources.GetObject("labelControl5.ShowHelp"))));
            // 
            // cbDatabaseTable
            // 
            resources.ApplyResources(this.cbDatabaseTable, "cbDatabaseTable");
            this.helpProvider.SetHelpKeyword(this.cbDatabaseTable, resources.GetString("cbDatabaseTable.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.cbDatabaseTable, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("cbDatabaseTable.HelpNavigator"))));
            this.cbDatabaseTable.Name = "cbDatabaseTable";
            this.cbDatabaseTable.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cbDatabaseTable.Properties.Buttons")))),
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cbDatabaseTable.Properties.Buttons1"))), resources.GetString("cbDatabaseTable.Properties.Buttons2"), ((int)(resources.GetObject("cbDatabaseTable.Properties.Buttons3"))), ((bool)(resources.GetObject("cbDatabaseTable.Properties.Buttons4"))), ((bool)(resources.GetObject("cbDatabaseTable.Properties.Buttons5"))), ((bool)(resources.GetObject("cbDatabaseTable.Properties.Buttons6"))), ((DevExpress.XtraEditors.ImageLocation)(resources.GetObject("cbDatabaseTable.Properties.Buttons7"))), ((System.Drawing.Image)(resources.GetObject("cbDatabaseTable.Properties.Buttons8"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject2, resources.GetString("cbDatabaseTable.Properties.Buttons9"), resources.GetObject("cbDatabaseTable.Properties.Buttons10"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("cbDatabaseTable.Properties.Buttons11"))), ((bool)(resources.GetObject("cbDatabaseTable.Properties.Buttons12"))))});
            this.helpProvider.SetShowHelp(this.cbDatabaseTable, ((bool)(resources.GetObject("cbDatabaseTable.ShowHelp"))));
            this.cbDatabaseTable.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.cbDatabaseTable_ButtonPressed);
            // 
            // labelControl1
            // 
            this.helpProvider.SetHelpKeyword(this.labelControl1, resources.GetString("labelControl1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelControl1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelControl1.HelpNavigator"))));
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            this.helpProvider.SetShowHelp(this.labelControl1, ((bool)(resources.GetObject("labelControl1.ShowHelp"))));
            // 
            // tbRefreshInterval
            // 
            resources.ApplyResources(this.tbRefreshInterval, "tbRefreshInterval");
            this.tbRefreshInterval.Name = "tbRefreshInterval";
            this.tbRefreshInterval.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.tbRefreshInterval.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.tbRefreshInterval.Properties.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.tbRefreshInterval.Properties.Mask.EditMask = resources.GetString("tbRefreshInterval.Properties.Mask.EditMask");
            this.tbRefreshInterval.Properties.Mask.SaveLiteral = ((bool)(resources.GetObject("tbRefreshInterval.Properties.Mask.SaveLiteral")));
            this.tbRefreshInterval.Properties.Mask.UseMaskAsDisplayFormat = ((bool)(resources.GetObject("tbRefreshInterval.Properties.Mask.UseMaskAsDisplayFormat")));
            this.tbRefreshInterval.Properties.MaxValue = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.tbRefreshInterval.Properties.MinValue = new decimal(new int[] {
            500,
            0,
            0,
            0});
            // 
            // DbConfigControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.cbDatabaseTable);
            this.Controls.Add(this.cbConnectionStatus);
            this.Controls.Add(this.gdTableColumns);
            this.Controls.Add(this.btnCheckConnection);
            this.Controls.Add(this.cbDatabaseProvider);
            this.Controls.Add(this.lblFileOrHostName);
            this.Controls.Add(this.labelControl6);
            this.Controls.Add(this.tbConnectionString);
            this.Controls.Add(this.btnReadColumns);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.tbRefreshInterval);
            this.MinimumSize = new System.Drawing.Size(361, 280);
            this.Name = "DbConfigControl";
            this.Load += new System.EventHandler(this.DbConfigControlLoad);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbConnectionStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gdTableColumns)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvTableColumns)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabaseProvider.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbConnectionString.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabaseTable.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tbRefreshInterval.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
