using System;
using System.Net.Sockets;
using System.Xml.Linq;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Receiver.Net;

namespace Galmevex.Log4View.NLog
{
    /// <summary>
    /// Represents a NLog LogEvent using Udp or Tcp to send messages
    /// </summary>
    public class NetworkTargetNode : UdpAppenderNode
    {
        internal NetworkTargetNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
            NewLine = GetAttributeBool("newLine", false);
            MaxMessageSize = GetAttributeInt("maxMessageSize", 65000);
            var url = GetAttributeString("address", string.Empty); //e.g. tcp://localhost:9999
            var ids = url.Split(':');
            // Any other number of colon parts, such as an IPv6 host, leaves Protocol, Address and
            // Port unset.
            if (ids.Length == 3)
            {
                Protocol = ParseProtocol(ids[0]);
                Address = ids[1].TrimStart('/');
                // A non-numeric port leaves Port at zero.
                int.TryParse(ids[2], out int port);
                Port = port;
            }
        }

        public ProtocolType Protocol { get; private set; }

        private static ProtocolType ParseProtocol(string proto)
        {
            // Matching is case-sensitive, so "UDP" falls through to ProtocolType.IP.
            switch (proto)
            {
                case "tcp":
                case "tcp4":
                case "tcp6":
                    return ProtocolType.Tcp;
                case "udp":
                case "udp4":
                case "udp6":
                    return ProtocolType.Udp;
                default:
                    return ProtocolType.IP;
            }
        }

        /// <summary>
        /// Get a value, which indicates whether the appender can be configured to send 
        /// events to Log4View. False if Protocol is other than Udp.
        /// </summary>
        public override bool IsConfigurableByLog4View
        {
            get { return Protocol == ProtocolType.Udp; }
        }
    }
}
