/*
 * Serializable settings of a database receiver: connection string, provider, table, polling
 * interval and column definitions. The three constructors fill it from defaults, from a parsed DB
 * appender node, or from a legacy DsConfig row, and each sets RefreshInterval to 1000.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Galmevex.Log4View.Configuration;
using System.Runtime.Serialization;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Utils;

namespace Galmevex.Log4View.Db
{
	[Serializable, DataContract]
	public class DbReceiverConfig : ReceiverConfig
	{
		/// <summary>
		/// Serialized under the name DbColumns. Being readonly, the list is edited through the
		/// DbColumns property and never replaced.
		/// </summary>
		[DataMember(Name = "DbColumns")]
		private readonly ConfigList<DbColumnConfig> _dbColumns = new ConfigList<DbColumnConfig>();

		public DbReceiverConfig()
		{
			ReadFromBeginning = true;
			DatabaseTable = string.Empty;
			ConnectionString = string.Empty;
			DatabaseProvider = string.Empty;
			Name = "DB Receiver";
			RefreshInterval = 1000;
		}

		/// <summary>
		/// Columns copied from the appender parameters are never keys. ReadFromBeginning keeps its
		/// false default here, unlike in the parameterless constructor. With a null node the string
		/// properties stay null rather than empty.
		/// </summary>
		internal DbReceiverConfig(DbAppenderNode node, SourceConfig source)
		{
			if (node != null)
			{
				ConnectionString = node.ConnectionString;
				DatabaseTable = node.DatabaseTable;
				DatabaseProvider = node.DatabaseProvider;
				ParserType = node.Layout.ParserType;
				RefreshInterval = 1000;

				foreach (var sourceParam in node.Parameters)
				{
					_dbColumns.Add(new DbColumnConfig
					{
						Name = sourceParam.Name,
						Pattern = sourceParam.ConversionPattern,
						ParserType = sourceParam.ParserType,
						Type = (SerializableType)DbReceiver.ConvertDbType(sourceParam.DbType),
						IsKey = false,
					});
				}
			}
			if (source != null)
			{
				Name = source.Name;
			}
		}

		internal DbReceiverConfig(DsConfig.ReceiversRow receiver, DsConfig oldConfig)
			: base(receiver)
		{
			// The legacy row keeps the connection string in FileOrHostName.
			ConnectionString = receiver.FileOrHostName;
			DatabaseProvider = receiver.DatabaseProvider;
			DatabaseTable = receiver.DatabaseTable;
			ReadFromBeginning = receiver.ReadFromBeginning;
			RefreshInterval = 1000;

			// Every DBParameters row of oldConfig is copied as a column, keeping its key flag.
			foreach (var parameter in oldConfig.DBParameters)
			{
				_dbColumns.Add(new DbColumnConfig
				{
					Pattern = parameter.ConversionPattern,
					IsKey = parameter.Key,
					Name = parameter.Name,
					ParserType = parameter.ParserTypeEnum,
					Type = (SerializableType)parameter.Type
				});
			}
		}


		[DataMember]
		public bool ReadFromBeginning { get; set; }

		[DataMember]
		public string ConnectionString { get; set; }

		[DataMember]
		public string DatabaseProvider { get; set; }

		[DataMember]
		public string DatabaseTable { get; set; }

		[DataMember]
		public int RefreshInterval { get; set; }

		public override string ReceiverTypeId
		{
			get { return "Galmevex.DbReceiver"; }
		}

		public override string Description
		{
			get
			{
				var conString = new ConnectionString(ConnectionString);
				// For example, provider "SqlClient", data source "srv", database "logs" and table
				// "Log" give "[SqlClient] srv.logs.Log".
				return string.Format("[{0}] {1}.{2}.{3}", DatabaseProvider, conString.Datasource, conString.Database, DatabaseTable);
			}
		}

		public ConfigList<DbColumnConfig> DbColumns
		{
			get { return _dbColumns; }
		}
	}
}
