/*
 * Builds a DataSet by hand with two tables, Receivers and DBParameters, and reads their rows
 * through typed read-only properties. The constructor adds each table as a ConfigTable with its
 * name, a row factory and column specs. The table calls NewRowFromBuilder whenever it creates a
 * row, so rows come out as ReceiversRow or DBParametersRow. Every property read goes through
 * Field, which turns an empty cell into the type's default. DBParameters rows also turn stored
 * names back into a ParserType and a Type.
 */
using System;
using System.Data;
using System.Linq;

namespace Galmevex.Log4View.Configuration
{
    /// <summary>
    /// The older configuration, a DataSet saved as XML: its receivers and the columns of its
    /// database receivers.
    /// </summary>
    public class DsConfig : DataSet
    {
        public DsConfig()
        {
            // DataSetName becomes the root element name when the set is written as XML.
            DataSetName = "DsConfig";
            // A column spec is "Name" for a string column or "Name:bool" for a bool one;
            // ReadFromBeginning is the only bool column here.
            Tables.Add(new ConfigTable<ReceiversRow>("Receivers", builder => new ReceiversRow(builder),
                "Name", "ReceiverType", "FileOrHostName", "DatabaseProvider", "DatabaseTable", "ReadFromBeginning:bool"));
            // Key is the only bool column; ParserType and Type are stored as names and parsed by
            // the row's properties.
            Tables.Add(new ConfigTable<DBParametersRow>("DBParameters", builder => new DBParametersRow(builder),
                "Name", "ConversionPattern", "Key:bool", "ParserType", "Type"));
        }

        public ConfigTable<ReceiversRow> Receivers
        {
            // The cast holds because the constructor added the table under this name with this
            // type.
            get { return (ConfigTable<ReceiversRow>)Tables["Receivers"]; }
        }

        public ConfigTable<DBParametersRow> DBParameters
        {
            get { return (ConfigTable<DBParametersRow>)Tables["DBParameters"]; }
        }

        /// <summary>
        /// A table of typed rows; its columns are strings unless named "Name:bool".
        /// </summary>
        public class ConfigTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            /// <summary>
            /// Builds the typed row in NewRowFromBuilder, so one generic table serves any row type
            /// whose constructor takes a builder.
            /// </summary>
            private readonly Func<DataRowBuilder, TRow> _newRow;

            internal ConfigTable(string tableName, Func<DataRowBuilder, TRow> newRow, params string[] columns)
            {
                TableName = tableName;
                _newRow = newRow;
                // Splitting on ':' gives one part for a string column and two for a bool one; any
                // suffix makes the column bool, e.g. "Key:bool" gives a bool column named Key.
                foreach (var column in columns.Select(c => c.Split(':')))
                    Columns.Add(column[0], column.Length > 1 ? typeof(bool) : typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return _newRow(builder);
            }

            /// <summary>
            /// Names the row type to the DataTable; it has to agree with what the factory returns.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }
        }

        public class ReceiversRow : DataRow
        {
            internal ReceiversRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string Name
            {
                get { return Field<string>(this, "Name"); }
            }

            public string ReceiverType
            {
                get { return Field<string>(this, "ReceiverType"); }
            }

            public string FileOrHostName
            {
                get { return Field<string>(this, "FileOrHostName"); }
            }

            public string DatabaseProvider
            {
                get { return Field<string>(this, "DatabaseProvider"); }
            }

            public string DatabaseTable
            {
                get { return Field<string>(this, "DatabaseTable"); }
            }

            public bool ReadFromBeginning
            {
                get { return Field<bool>(this, "ReadFromBeginning"); }
            }
        }

        public class DBParametersRow : DataRow
        {
            internal DBParametersRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string Name
            {
                get { return Field<string>(this, "Name"); }
            }

            public string ConversionPattern
            {
                get { return Field<string>(this, "ConversionPattern"); }
            }

            public bool Key
            {
                get { return Field<bool>(this, "Key"); }
            }

            /// <summary>
            /// The parser type, saved by its name.
            /// </summary>
            public ParserType ParserTypeEnum
            {
                // An empty cell reads as Ignore; Enum.Parse here is case-sensitive and throws on a
                // name that ParserType lacks, e.g. "Text" gives ParserType.Text.
                get { return (ParserType)Enum.Parse(typeof(ParserType), Field<string>(this, "ParserType") ?? "Ignore"); }
            }

            /// <summary>
            /// The column's type, saved by its name (e.g. System.Int32).
            /// </summary>
            public Type Type
            {
                // An empty cell reads as System.String; Type.GetType returns null for a name it
                // cannot resolve.
                get { return System.Type.GetType(Field<string>(this, "Type") ?? "System.String"); }
            }
        }

        /// <summary>
        /// A column's value; the column type's default where the row holds none.
        /// </summary>
        private static T Field<T>(DataRow row, string column)
        {
            // IsNull is checked first because a DBNull cell cannot be cast to T; an empty bool
            // cell therefore reads false.
            return row.IsNull(column) ? default(T) : (T)row[column];
        }
    }
}
