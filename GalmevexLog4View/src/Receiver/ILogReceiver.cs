using System;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// A source of log messages, created by its <see cref="IReceiverFactory" /> and started by the host.
    /// </summary>
    public interface ILogReceiver : IDisposable
    {
        /// <summary>
        /// Raised with each block of new messages.
        /// </summary>
        event EventHandler<MessagesReceivedEventArgs> MessagesReceived;

        void Start();
        void CancelRead();
        bool ReceiveMessages { get; set; }
        bool IsInitiated { get; }

        /// <summary>
        /// With UseFilter set, only messages from ReadFrom until ReadUntil are read.
        /// </summary>
        bool UseFilter { get; set; }
        DateTime ReadFrom { get; set; }
        DateTime ReadUntil { get; set; }
    }
}
