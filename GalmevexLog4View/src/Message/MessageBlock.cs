using System.Collections.Generic;

namespace Galmevex.Log4View.Message
{
    /// <summary>
    /// The messages a receiver hands to the viewer in one go.
    /// </summary>
    public class MessageBlock : List<LogMessage>
    {
    }
}
