using System;
using System.Data;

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
            DataSetName = "DsConfig";
            Tables.Add(new ReceiversDataTable());
            Tables.Add(new DBParametersDataTable());
        }

        public ReceiversDataTable Receivers
        {
            get { return (ReceiversDataTable)Tables["Receivers"]; }
        }

        public DBParametersDataTable DBParameters
        {
            get { return (DBParametersDataTable)Tables["DBParameters"]; }
        }

        public class ReceiversDataTable : TypedTableBase<ReceiversRow>
        {
            public ReceiversDataTable()
            {
                TableName = "Receivers";
                Columns.Add("Name", typeof(string));
                Columns.Add("ReceiverType", typeof(string));
                Columns.Add("FileOrHostName", typeof(string));
                Columns.Add("DatabaseProvider", typeof(string));
                Columns.Add("DatabaseTable", typeof(string));
                Columns.Add("ReadFromBeginning", typeof(bool));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ReceiversRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ReceiversRow);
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

        public class DBParametersDataTable : TypedTableBase<DBParametersRow>
        {
            public DBParametersDataTable()
            {
                TableName = "DBParameters";
                Columns.Add("Name", typeof(string));
                Columns.Add("ConversionPattern", typeof(string));
                Columns.Add("Key", typeof(bool));
                Columns.Add("ParserType", typeof(string));
                Columns.Add("Type", typeof(string));
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new DBParametersRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(DBParametersRow);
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
                get { return (ParserType)Enum.Parse(typeof(ParserType), Field<string>(this, "ParserType") ?? "Ignore"); }
            }

            /// <summary>
            /// The column's type, saved by its name (e.g. System.Int32).
            /// </summary>
            public Type Type
            {
                get { return System.Type.GetType(Field<string>(this, "Type") ?? "System.String"); }
            }
        }

        /// <summary>
        /// A column's value; the column type's default where the row holds none.
        /// </summary>
        private static T Field<T>(DataRow row, string column)
        {
            return row.IsNull(column) ? default(T) : (T)row[column];
        }
    }
}
