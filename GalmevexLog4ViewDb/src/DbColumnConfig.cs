/*
 * Serializable description of one database column the receiver reads: its name, conversion
 * pattern, parser type, value type, and whether it is the key column.
 */
using System;
using Galmevex.Log4View.Configuration;
using System.Runtime.Serialization;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.Db
{
	[DataContract, Serializable]
	public class DbColumnConfig : ConfigBase<DbColumnConfig>
    {
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Pattern { get; set; }

		[DataMember]
		public ParserType ParserType { get; set; }

		[DataMember]
		public SerializableType Type { get; set; }

		[DataMember]
		public bool IsKey { get; set; }
    }
}
