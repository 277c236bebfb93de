using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// Maps the parameters of an "INSERT INTO table (columns) VALUES (parameters)" command to the
    /// columns they are written to.
    /// </summary>
    public class ParameterMapping
    {
        private static readonly Regex InsertCommand = new Regex(@"insert\s+into\s+[^(]+\(([^)]*)\)\s*values\s*\(([^)]*)\)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly char[] ParameterMarks = { '@', ':', '?' };

        private readonly IList<string> _columns = new List<string>();
        private readonly IList<string> _values = new List<string>();

        public ParameterMapping(string commandText)
        {
            var match = InsertCommand.Match(commandText ?? string.Empty);
            if (match.Success)
            {
                _columns = Split(match.Groups[1].Value, "[]`\"");
                _values = Split(match.Groups[2].Value, "");
            }
        }

        private static IList<string> Split(string list, string quotes)
        {
            return list.Split(',').Select(item => item.Trim().Trim(quotes.ToCharArray())).ToList();
        }

        /// <summary>
        /// The column of the parameter: by its place in the VALUES list, else by its position;
        /// without a column list, the parameter's own name.
        /// </summary>
        public string GetName(string paramName, int position)
        {
            var name = paramName.TrimStart(ParameterMarks);
            var index = _values.Select(v => v.TrimStart(ParameterMarks)).ToList().FindIndex(v => v.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                index = position;
            return index < _columns.Count ? _columns[index] : name;
        }
    }
}
