/*
 * MEF-exported factory through which the receiver framework gets database receivers, their
 * configurations and their configuration control. A configuration is built in one of three ways:
 * blank defaults, a parsed DbAppenderNode, or a converted legacy DsConfig receivers row. The last
 * two return null when the input is not a database one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Db.Resources;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Receiver;

namespace Galmevex.Log4View.Db
{
	[Export(typeof(IReceiverFactory))]
	public class DbReceiverFactory : IReceiverFactory
	{
		/// <summary>
		/// This is the same literal that DbReceiverConfig.ReceiverTypeId returns.
		/// </summary>
		internal const string TypeId = "Galmevex.DbReceiver";

		public string ReceiverTypeId
		{
			get { return TypeId; }
		}

		public string Name
		{
			get { return Resource.DatabaseReceiver; }
		}

		public string HelpKeyword
		{
			get { return "Database_Receiver.html"; }
		}

		public Bitmap LargeBitmap
        {
			get { return Resource.DBReceiver128; }
        }

        public Bitmap SmallBitmap
        {
			get { return Resource.DBReceiver16; }
        }

		public IEnumerable<Type> ConfigType
		{
			get
			{
				return new Type[]
				{
					typeof(DbReceiverConfig),
					typeof(DbColumnConfig)
				};
			}
		}

		public ILogReceiver CreateReceiver(ReceiverConfig receiverConfig)
		{
			return new DbReceiver(this, receiverConfig);
		}

		public ReceiverConfig CreateReceiverDefinition()
		{
			return new DbReceiverConfig();
		}

		public ReceiverConfig CreateReceiverConfig(SourceConfig source, AppenderNode appender)
		{
			// Appenders of any other kind get null instead of a configuration.
			var dbAppender = appender as DbAppenderNode;
			if (dbAppender == null)
			{
				return null;
			}

			return new DbReceiverConfig(dbAppender, source);
		}

		public ReceiverConfig ConvertReceiverDefinition(DsConfig.ReceiversRow receiver, DsConfig oldConfig)
		{
			// Only legacy rows whose type is "Database" are converted; all others yield null.
			if (receiver.ReceiverType != "Database")
			{
				return null;
			}
			return new DbReceiverConfig(receiver, oldConfig);
		}

		public IReceiverControl CreateReceiverControl(ReceiverConfig receiverConfig, IReceiverForm receiverForm)
		{
			// The cast throws InvalidCastException unless the config is a DbReceiverConfig.
			return new DbConfigControl((DbReceiverConfig)receiverConfig, receiverForm);
		}
	}
}
