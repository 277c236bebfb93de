using System;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// Base of the receivers: holds their configuration and hands their messages to the host.
    /// </summary>
    public abstract class LogReceiver : ILogReceiver
    {
        protected LogReceiver(IReceiverFactory factory, ReceiverConfig config)
        {
            Factory = factory;
            Config = config;
        }

        /// <summary>
        /// The host's progress display; null where the host has none.
        /// </summary>
        public static IProgressView MainForm { get; set; }

        public event EventHandler<MessagesReceivedEventArgs> MessagesReceived;

        public IReceiverFactory Factory { get; private set; }
        public ReceiverConfig Config { get; private set; }
        public bool ReceiveMessages { get; set; }
        public bool IsInitiated { get; protected set; }
        public bool UseFilter { get; set; }
        public DateTime ReadFrom { get; set; }
        public DateTime ReadUntil { get; set; }

        /// <summary>
        /// The framework whose patterns the configuration's columns use.
        /// </summary>
        public ILoggingFramework LoggingFramework
        {
            get { return LoggingFrameworks.Get(Config.LoggingFrameworkId); }
        }

        public abstract void Start();

        public virtual void CancelRead()
        {
        }

        public virtual void Dispose()
        {
        }

        protected LogMessage CreateLogMessage()
        {
            return new LogMessage(this);
        }

        protected void AddNewMessages(MessageBlock messages)
        {
            var handler = MessagesReceived;
            if (handler != null && messages.Count > 0)
                handler(this, new MessagesReceivedEventArgs(messages));
        }
    }
}
