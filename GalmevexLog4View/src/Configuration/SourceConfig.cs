using System;
using System.Runtime.Serialization;

namespace Galmevex.Log4View.Configuration
{
    /// <summary>
    /// A logging framework's configuration file from which receivers are made.
    /// </summary>
    [Serializable, DataContract]
    public class SourceConfig
    {
        [DataMember]
        public string Name { get; set; }
    }
}
