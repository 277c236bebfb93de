/*
 * Parses a connection string once into ordered key/value sections and looks keys up without case.
 * Provider, server and database are read under their common alternative keys. Adjust rebuilds the
 * string without the chosen keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galmevex.Log4View.Utils
{
    /// <summary>
    /// A connection string split into its "key=value;" sections; keys compare without case.
    /// </summary>
    public class ConnectionString
    {
        private readonly List<KeyValuePair<string, string>> _sections = new List<KeyValuePair<string, string>>();

        public ConnectionString(string connectionString)
        {
            // A null string gives no sections. Each part split at ';' is cut at its first '=', so
            // "Options=a=b" yields key Options and value "a=b".
            foreach (var section in (connectionString ?? string.Empty).Split(';'))
            {
                var pos = section.IndexOf('=');
                // Parts without '=', or with an empty key as in "=x", are dropped.
                if (pos > 0)
                    _sections.Add(new KeyValuePair<string, string>(section.Substring(0, pos).Trim(), section.Substring(pos + 1).Trim()));
            }
        }

        public string this[string key]
        {
            get
            {
                // With a repeated key the first section wins; an absent key yields the default
                // pair, whose Value is null.
                var section = _sections.FirstOrDefault(s => s.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
                return section.Value;
            }
        }

        public bool ContainsKey(string key)
        {
            // A key present with an empty value, as in "Database=", counts as present.
            return this[key] != null;
        }

        public string Provider
        {
            get { return this["Provider"]; }
        }

        public string Datasource
        {
            get { return this["Data Source"] ?? this["Server"] ?? this["Host"]; }
        }

        public string Database
        {
            get { return this["Database"] ?? this["Initial Catalog"]; }
        }

        /// <summary>
        /// The connection string without the named sections.
        /// </summary>
        public string Adjust(IEnumerable<string> sectionsToDrop)
        {
            var drop = new HashSet<string>(sectionsToDrop, StringComparer.OrdinalIgnoreCase);
            // Kept sections are rewritten as trimmed key=value text, so the input's spacing and
            // empty parts are lost.
            return string.Join(";", _sections.Where(s => !drop.Contains(s.Key)).Select(s => s.Key + "=" + s.Value));
        }
    }
}
