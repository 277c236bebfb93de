using System;
using System.Linq;

namespace Galmevex.Log4View.Message
{
    /// <summary>
    /// A field of <see cref="LogMessage" /> and the column names that usually hold it.
    /// </summary>
    public class MessageField
    {
        private readonly string[] _columnNames;

        public MessageField(string name, params string[] columnNames)
        {
            Name = name;
            _columnNames = columnNames;
        }

        public string Name { get; private set; }

        public bool Matches(string columnName)
        {
            return Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)
                || _columnNames.Any(n => n.Equals(columnName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
