using System;
using System.Collections.Generic;
using Galmevex.Log4View.Receiver;

namespace Galmevex.Log4View.Message
{
    /// <summary>
    /// One log entry as the viewer shows it.
    /// </summary>
    public class LogMessage
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <param name="receiver">The receiver that read the message; may be null.</param>
        public LogMessage(ILogReceiver receiver)
        {
            Receiver = receiver;
        }

        public ILogReceiver Receiver { get; private set; }

        /// <summary>
        /// The value of the source's key column, which orders the messages of one source.
        /// </summary>
        public IComparable Key { get; set; }

        public DateTimeOffset Time { get; set; }
        public string Level { get; set; }
        public string Thread { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public string Domain { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public string Class { get; set; }
        public string Method { get; set; }
        public string File { get; set; }
        public string Line { get; set; }
        public string Ndc { get; set; }

        public IDictionary<string, string> Properties
        {
            get { return _properties; }
        }
    }
}
