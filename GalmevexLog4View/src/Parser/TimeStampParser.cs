/*
 * Sets LogMessage.Time from a date value taken as it is, or else by parsing its text.
 */
using System;
using System.Globalization;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// Sets the message time from a date value or its text.
    /// </summary>
    public class TimeStampParser : IElementParser
    {
        public void Parse(object content, LogMessage msg)
        {
            if (content is DateTimeOffset)
                msg.Time = (DateTimeOffset)content;
            else if (content is DateTime)
                msg.Time = new DateTimeOffset((DateTime)content);
            else if (content != null && !(content is DBNull))
                msg.Time = DateTimeOffset.Parse(Convert.ToString(content, CultureInfo.InvariantCulture).Replace(',', '.'), CultureInfo.InvariantCulture);
        }
    }
}
