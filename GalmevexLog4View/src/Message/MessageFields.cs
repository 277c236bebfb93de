/*
 * Maps table column names to message fields. FindMatching walks the fourteen fields in order and
 * returns the first whose own name or one of its other names equals the column name, ignoring
 * case. No name appears twice in the list, so e.g. "LogLevel" finds Level and "machinename" finds
 * Host.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galmevex.Log4View.Message
{
    public static class MessageFields
    {
        private static readonly IList<MessageField> Fields = new List<MessageField>
        {
            new MessageField("Time", "Timestamp", "LogTime"),
            new MessageField("Date", "DateTime", "LogDate"),
            new MessageField("Exception", "StackTrace"),
            new MessageField("Level", "LogLevel", "Severity"),
            new MessageField("Thread", "ThreadName", "ThreadId"),
            new MessageField("Logger", "LoggerName", "Category"),
            new MessageField("Message", "Msg", "Text"),
            new MessageField("Domain", "AppDomain"),
            new MessageField("User", "UserName", "Identity"),
            new MessageField("Host", "HostName", "MachineName"),
            new MessageField("Class", "ClassName"),
            new MessageField("Method", "MethodName"),
            new MessageField("File", "FileName"),
            new MessageField("Line", "LineNumber")
        };

        /// <summary>
        /// The field a table column of that name holds, or null.
        /// </summary>
        public static MessageField FindMatching(string columnName)
        {
            // A column name that no field knows, or a null one, matches nothing and gives null.
            return Fields.FirstOrDefault(field => field.Matches(columnName));
        }
    }
}
