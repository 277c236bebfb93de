using Galmevex.Log4View.Configuration;

namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// A receiver's page in the host's receiver dialog.
    /// </summary>
    public interface IReceiverControl
    {
        ReceiverConfig ReceiverConfig { get; }

        /// <summary>
        /// Writes the page's values into ReceiverConfig.
        /// </summary>
        void WriteConfiguration();

        bool ReadFilterEnabled { get; }
        bool IsModified { get; }
        bool IsValid { get; }

        /// <param name="calledFromReceiverForm">True when the receiver form itself calls.</param>
        void UpdateControls(bool calledFromReceiverForm = false);
    }
}
