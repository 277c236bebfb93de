/*
 * Turns one raw value read for a layout pattern into a field of a LogMessage. Parse makes an
 * invariant-culture string of the value and switches on the pattern kind. Dates go to
 * TimeStampParser, exceptions and stack traces go to ExceptionParser, and context patterns go to
 * Host or the Properties map. The remaining kinds go straight into one message field. Kinds
 * without a case, such as Newline, ProcessId and PerformanceCounter, leave the message unchanged.
 */
using System;
using System.Globalization;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// Puts one value into the message field that its layout pattern names.
    /// </summary>
    public class ElementParser : IElementParser
    {
        private const string HostNameProperty = "log4net:HostName";
        private readonly LayoutPattern _pattern;

        public ElementParser(LayoutPattern pattern)
        {
            _pattern = pattern;
        }

        public void Parse(object content, LogMessage msg)
        {
            // A missing value, such as a database null, leaves the field as it was rather than
            // clearing it.
            if (content == null || content is DBNull)
                return;
            var conversionPattern = _pattern.ConversionPattern;
            // Strings pass as they are; other values, such as a number from a column, are
            // formatted with the invariant culture so the text does not depend on the machine's
            // locale.
            var value = content as string ?? Convert.ToString(content, CultureInfo.InvariantCulture);
            switch (conversionPattern.Pattern)
            {
                case Pattern.Date:
                case Pattern.UtcDate:
                case Pattern.Timestamp:
                    // The raw content goes on, not the string, so a DateTime or DateTimeOffset
                    // column keeps its type.
                    new TimeStampParser().Parse(content, msg);
                    break;
                case Pattern.Ticks:
                    // The value counts 100-nanosecond ticks; the DateTime has an unspecified kind,
                    // so the local offset is applied.
                    msg.Time = new DateTimeOffset(new DateTime(Convert.ToInt64(content, CultureInfo.InvariantCulture)));
                    break;
                case Pattern.Exception:
                case Pattern.StackTrace:
                    new ExceptionParser().Parse(content, msg);
                    break;
                case Pattern.Level:
                    msg.Level = value;
                    break;
                case Pattern.Logger:
                    msg.Logger = value;
                    break;
                case Pattern.Message:
                    msg.Message = value;
                    break;
                case Pattern.ThreadName:
                case Pattern.ThreadId:
                    // Name and id share one field; if a layout holds both, the value parsed later
                    // wins.
                    msg.Thread = value;
                    break;
                case Pattern.MachineName:
                    msg.Host = value;
                    break;
                case Pattern.Identity:
                case Pattern.UserName:
                case Pattern.WindowsIdentity:
                    msg.User = value;
                    break;
                case Pattern.AppDomain:
                case Pattern.ProcessName:
                    msg.Domain = value;
                    break;
                case Pattern.NestedContext:
                    msg.Ndc = value;
                    break;
                case Pattern.MappedContext:
                case Pattern.EventContext:
                    // This property key holds the host name. Any other key is stored in
                    // Properties, where a repeated key keeps the last value. A pattern that names
                    // no key is stored under the empty key.
                    if (conversionPattern.Item == HostNameProperty)
                        msg.Host = value;
                    else
                        msg.Properties[conversionPattern.Item ?? string.Empty] = value;
                    break;
                case Pattern.Type:
                case Pattern.Class:
                case Pattern.Callsite:
                    msg.Class = value;
                    break;
                case Pattern.Method:
                    msg.Method = value;
                    break;
                case Pattern.File:
                    msg.File = value;
                    break;
                case Pattern.Line:
                    msg.Line = value;
                    break;
            }
        }
    }
}
