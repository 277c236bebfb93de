using System;
using System.Collections.Generic;
using System.Drawing;
using Galmevex.Log4View.Configuration;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.Receiver
{
    /// <summary>
    /// A receiver type; the host finds its factories as MEF exports.
    /// </summary>
    public interface IReceiverFactory
    {
        string ReceiverTypeId { get; }
        string Name { get; }
        string HelpKeyword { get; }
        Bitmap LargeBitmap { get; }
        Bitmap SmallBitmap { get; }

        /// <summary>
        /// Types the host must know to serialize this receiver's configuration.
        /// </summary>
        IEnumerable<Type> ConfigType { get; }

        ILogReceiver CreateReceiver(ReceiverConfig receiverConfig);
        ReceiverConfig CreateReceiverDefinition();

        /// <summary>
        /// A configuration for an appender of a logging framework's configuration; null when this
        /// receiver type cannot read that appender.
        /// </summary>
        ReceiverConfig CreateReceiverConfig(SourceConfig source, AppenderNode appender);

        /// <summary>
        /// A configuration for a receiver of the older DataSet configuration; null when it is of
        /// another type.
        /// </summary>
        ReceiverConfig ConvertReceiverDefinition(DsConfig.ReceiversRow receiver, DsConfig oldConfig);

        IReceiverControl CreateReceiverControl(ReceiverConfig receiverConfig, IReceiverForm receiverForm);
    }
}
