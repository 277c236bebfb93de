/*
 * Describes one table column to read log messages from: its name, value type, whether it holds the
 * message key, and how its content is parsed into a log message. Instances come from explicit
 * values, from a schema DataColumn or from a column config. Parse builds a parser on its first use
 * and keeps it for later rows. Columns compare equal by name alone.
 */
using System;
using System.Data;
using JetBrains.Annotations;
using Galmevex.Log4View.Parser;
using Galmevex.Log4View.Utils.Collections;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Message;

namespace Galmevex.Log4View.Db
{
    public class DBColumn
    {
        private IElementParser _parser;

        public string Name { get; private set; }
        public string Pattern { get; set; }
        public ParserType ParserType { get; set; }
        public Type Type { get; private set; }
        public bool IsKey { get; set; }

        [UsedImplicitly]
        public DBColumn()
        {
        }

        public DBColumn(string name, string pattern, ParserType parserType, bool key, Type type)
        {
            Name = name;
            Pattern = pattern;
            ParserType = parserType;
            Type = type;
            IsKey = key;
        }

        public DBColumn(DataColumn column)
        {
            Name = column.ColumnName;
            Pattern = "";
            ParserType = ParserType.Ignore;
            Type = column.DataType;
            // Both "UserId" and "Paid" end in "id" in lower case, so both count as keys, as does
            // any auto-increment column.
            IsKey = Name.ToLowerInvariant().EndsWith("id") || column.AutoIncrement;
        }

        public DBColumn(DbColumnConfig config)
        {
            Name = config.Name;
            Pattern = config.Pattern;
            ParserType = config.ParserType;
            Type = config.Type;
            IsKey = config.IsKey;
        }

        /// <summary>
        /// The parser is chosen from ParserType on the first call and cached, so changing
        /// ParserType or Pattern afterwards has no effect on this column. Ignore caches nothing and
        /// returns early on every call.
        /// </summary>
        internal void Parse(object content, LogMessage msg, ILoggingFramework loggingFramework)
        {
            if (_parser == null)
            {
                switch (ParserType)
                {
                    case ParserType.Ignore:
                        return;
                    case ParserType.Pattern:
                        _parser = CreateParser(loggingFramework.PatternstringParser.Parse(Pattern));
                        break;
                    case ParserType.TimeStamp:
                        _parser = new TimeStampParser();
                        break;
                    case ParserType.Exception:
                        _parser = new ExceptionParser();
                        break;
                    default:
                        throw new NotSupportedException("ParserType not supported: " + ParserType);
                }
            }
            _parser.Parse(content, msg);
        }

        private static IElementParser CreateParser(LinkedNodeList<LayoutPattern> patterns)
        {
            // A pattern list of exactly two nodes is handled by a single element parser built from
            // its first node; any other count uses a buffer parser over the whole list.
            if (patterns.Count == 2)
                return new ElementParser(patterns.First);
            return new BufferParser(null, patterns);
        }

        public override bool Equals(object obj)
        {
            var other = obj as DBColumn;
            // Two columns with the same name are equal whatever their type, pattern or key flag;
            // the name comparison is ordinal and case-sensitive.
            return other != null && Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
