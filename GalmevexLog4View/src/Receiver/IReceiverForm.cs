using System;

namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// The host's receiver dialog, which holds a receiver's <see cref="IReceiverControl" />.
    /// </summary>
    public interface IReceiverForm
    {
        /// <summary>
        /// Asks the dialog to update its controls after the page changed.
        /// </summary>
        void UpdateControls();

        bool UseReadFilter { get; set; }
        DateTime ReadFilterStart { get; set; }
        DateTime ReadFilterEnd { get; set; }
    }
}
