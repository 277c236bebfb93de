using System;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// Sets the exception text of the message.
    /// </summary>
    public class ExceptionParser : IElementParser
    {
        public void Parse(object content, LogMessage msg)
        {
            if (content != null && !(content is DBNull))
                msg.Exception = Convert.ToString(content);
        }
    }
}
