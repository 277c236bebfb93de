/*
 * Turns a log4net pattern string into a linked list of layout patterns and judges whether lines
 * written with it can be split again. Parse scans once from left to right, gathering literal text
 * into a prefix until a conversion specifier; a known specifier name becomes a LayoutPattern
 * carrying that prefix. CheckPatternForUniqueness parses the string and checks what follows each
 * multi-word field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galmevex.Log4View.Parser;
using Galmevex.Log4View.Utils.Collections;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// Parses log4net pattern strings such as "%date [%thread] %-5level %logger - %message%newline".
    /// </summary>
    public class Log4NetPatternstringParser : IPatternstringParser
    {
        /// <summary>
        /// log4net conversion names (case matters: %c is the logger, %C the class).
        /// </summary>
        private static readonly Dictionary<string, Pattern> Mappings = new Dictionary<string, Pattern>
        {
            { "date", Pattern.Date }, { "d", Pattern.Date }, { "utcdate", Pattern.UtcDate },
            { "timestamp", Pattern.Timestamp }, { "r", Pattern.Timestamp },
            { "level", Pattern.Level }, { "p", Pattern.Level },
            { "thread", Pattern.ThreadName }, { "t", Pattern.ThreadName },
            { "logger", Pattern.Logger }, { "c", Pattern.Logger },
            { "message", Pattern.Message }, { "m", Pattern.Message },
            { "newline", Pattern.Newline }, { "n", Pattern.Newline },
            { "exception", Pattern.Exception },
            { "appdomain", Pattern.AppDomain }, { "a", Pattern.AppDomain },
            { "username", Pattern.UserName }, { "w", Pattern.UserName },
            { "identity", Pattern.Identity }, { "u", Pattern.Identity },
            { "property", Pattern.MappedContext }, { "P", Pattern.MappedContext }, { "mdc", Pattern.MappedContext }, { "X", Pattern.MappedContext },
            { "ndc", Pattern.NestedContext }, { "x", Pattern.NestedContext },
            { "class", Pattern.Class }, { "type", Pattern.Class }, { "C", Pattern.Class },
            { "method", Pattern.Method }, { "M", Pattern.Method },
            { "file", Pattern.File }, { "F", Pattern.File },
            { "line", Pattern.Line }, { "L", Pattern.Line },
            { "location", Pattern.Callsite }, { "l", Pattern.Callsite }
        };

        /// <summary>
        /// Each pattern keeps the literal text in front of it as its prefix; "%%" is a literal
        /// percent sign, width modifiers such as "-5" are skipped and an unknown name is dropped.
        /// </summary>
        public LinkedNodeList<LayoutPattern> Parse(string patternString)
        {
            var list = new LinkedNodeList<LayoutPattern>();
            // Remembers the latest pattern added, so the end can tell whether the string already
            // ended with a newline pattern.
            LayoutPattern last = null;
            var prefix = new StringBuilder();
            var pos = 0;
            while (pos < patternString.Length)
            {
                var c = patternString[pos++];
                // A '%' as the last character has no name after it and is kept as literal text.
                if (c != '%' || pos == patternString.Length)
                {
                    prefix.Append(c);
                    continue;
                }
                // "%%" appends one '%' to the prefix and moves past both characters.
                if (patternString[pos] == '%')
                {
                    prefix.Append(patternString[pos++]);
                    continue;
                }
                // Skips alignment and width modifiers, e.g. "-5" in "%-5level" or ".30" in
                // "%.30logger".
                while (pos < patternString.Length && "-.0123456789".IndexOf(patternString[pos]) >= 0)
                    pos++;
                var start = pos;
                while (pos < patternString.Length && char.IsLetter(patternString[pos]))
                    pos++;
                // The name may be empty, e.g. for "%[", where '[' is not a letter; an empty name
                // is not in Mappings and '[' is read as literal text on the next pass.
                var name = patternString.Substring(start, pos - start);
                string item = null;
                // A braced option, as in "%property{user}", becomes the item; without a closing
                // brace the rest of the string is taken.
                if (pos < patternString.Length && patternString[pos] == '{')
                {
                    var end = patternString.IndexOf('}', pos);
                    if (end < 0)
                        end = patternString.Length;
                    item = patternString.Substring(pos + 1, end - pos - 1);
                    // With no closing brace pos becomes one past the length, which still ends the
                    // loop.
                    pos = end + 1;
                }
                Pattern pattern;
                if (Mappings.TryGetValue(name, out pattern))
                {
                    var conversionPattern = ConversionPattern.Get(pattern);
                    // With an item, a new ConversionPattern is built from the mapped one and the
                    // item.
                    last = new LayoutPattern(item == null ? conversionPattern : new ConversionPattern(conversionPattern, item), prefix.ToString());
                    list.AddLast(last);
                }
                // The prefix is cleared after every specifier, known or not, so literal text
                // before an unknown name is lost.
                prefix.Clear();
            }
            // A newline pattern is added unless the last pattern is already an end-of-line one;
            // literal text after the last specifier stays in the prefix and never reaches the
            // list.
            if (last == null || !last.IsEOL)
                list.AddLast(new LayoutPattern(ConversionPattern.Newline));
            return list;
        }

        /// <summary>
        /// A multi-word field must be followed by a separator that is not blank, or by the end of
        /// the line.
        /// </summary>
        public bool CheckPatternForUniqueness(string patternString)
        {
            // A null or empty pattern string counts as not unique.
            if (string.IsNullOrEmpty(patternString))
                return false;
            // A multi-word field passes only when a next pattern exists and is the end of line or
            // has a prefix with visible text, e.g. followed by " - %logger" it passes, by "
            // %logger" it fails because " " trims to nothing.
            return Parse(patternString).All(p => !p.ConversionPattern.MultiWord
                || (!p.IsLast && (p.Next.IsEOL || (p.Next.HasPrefix && p.Next.Prefix.Trim().Length > 0))));
        }
    }
}
