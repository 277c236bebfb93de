using System.Xml.Linq;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.Receiver.Net
{
    /// <summary>
    /// An appender that sends its events over the network.
    /// </summary>
    public class UdpAppenderNode : AppenderNode
    {
        public UdpAppenderNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
        }

        public bool NewLine { get; protected set; }
        public int MaxMessageSize { get; protected set; }
        public string Address { get; protected set; }
        public int Port { get; protected set; }

        /// <summary>
        /// Whether the appender can be set up to send its events to this viewer.
        /// </summary>
        public virtual bool IsConfigurableByLog4View
        {
            get { return true; }
        }
    }
}
