using System;
using System.Runtime.Serialization;

namespace Galmevex.Log4View.Configuration
{
    /// <summary>
    /// Settings of one receiver, saved by data contract with the types its factory names.
    /// </summary>
    [Serializable, DataContract]
    public abstract class ReceiverConfig
    {
        /// <summary>
        /// The viewer's own framework is log4net, so its patterns are the default.
        /// </summary>
        protected ReceiverConfig()
        {
            LoggingFrameworkId = "log4net";
        }

        protected ReceiverConfig(DsConfig.ReceiversRow receiver)
            : this()
        {
            Name = receiver.Name;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ParserType ParserType { get; set; }

        /// <summary>
        /// The framework whose pattern strings the configuration holds.
        /// </summary>
        [DataMember]
        public string LoggingFrameworkId { get; set; }

        public abstract string ReceiverTypeId { get; }

        public virtual string Description
        {
            get { return Name; }
        }
    }
}
