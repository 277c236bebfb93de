using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Parser;
using Galmevex.Log4View.Utils.Collections;

namespace Galmevex.Log4View.NLog
{
    /// <summary>
    /// Patternstring parser class.
    /// </summary>
    public class PatternstringParser : IPatternstringParser
    {
        #region Fields

        /// <summary>
        /// Pattern separator
        /// </summary>
        private const string PatternSeparator = @"${";

        /// <summary>
        /// Pattern terminator
        /// </summary>
        private const char PatternTerminator = '}';

        /// <summary>
        /// NLog layout renderer to Pattern mappings.
        /// </summary>
        private readonly Dictionary<string, Pattern> _patternsMappings = new Dictionary<string, Pattern>();

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the NLog patternstringparser class with the known layout renderers.
        /// <see href="http://nlog-project.org/wiki/Layout_renderers">NLog layout renderes</see>
        /// </summary>
        public PatternstringParser()
        {
            AddMapping(Pattern.Date, "date"); // LogTimestampPattern.PARAMS_DATE_PATTERN

            AddMapping(Pattern.Exception, "exception");

            AddMapping(Pattern.MachineName, "machinename");
            AddMapping(Pattern.Identity, "identity"); // not standard
            AddMapping(Pattern.Level, "level");
            AddMapping(Pattern.Logger, "logger");
            AddMapping(Pattern.MappedContext, "mdc");
            AddMapping(Pattern.Message, "message");
            AddMapping(Pattern.Newline, "newline");
            AddMapping(Pattern.NestedContext, "ndc");
            AddMapping(Pattern.ProcessName, "processname");
            AddMapping(Pattern.ProcessId, "processid");
            AddMapping(Pattern.EventContext, "event-context");
            AddMapping(Pattern.StackTrace, "stacktrace");
            AddMapping(Pattern.Ticks, "ticks");
            AddMapping(Pattern.ThreadName, "threadname");
            AddMapping(Pattern.ThreadId, "threadid");
            AddMapping(Pattern.Type, "type");
            AddMapping(Pattern.WindowsIdentity, "windows-identity");
            AddMapping(Pattern.UtcDate, "utcdate"); // LogTimestampPattern.PARAMS_UTC_DATE_PATTERN

            AddMapping(Pattern.Callsite, "callsite");
            AddMapping(Pattern.PerformanceCounter, "qpc");
        }

        #endregion
        private void AddMapping(Pattern pattern, string patternString)
        {
            _patternsMappings.Add(patternString, pattern);
        }

        #region IPatternstringParser Members

        /// <summary>
        /// Parses the logging patternstring into several <see cref="LayoutPattern" /> patterns.
        /// </summary>
        /// <param name="patternString">The patternstring to parse.</param>
        /// <returns>One <see cref="LinkedNodeList{LayoutPattern}" /> containing LayoutPattern(s)</returns>
        public LinkedNodeList<LayoutPattern> Parse(string patternString)
        {
            int start = 0;
            int pos = 0;
            var list = new LinkedNodeList<LayoutPattern>();
            // Loops while another "${" remains after pos; text after the last renderer is dropped.
            while (pos < patternString.Length && patternString.Substring(pos).Contains(PatternSeparator))
            {
                pos = patternString.Substring(pos).IndexOf(PatternSeparator) + pos;
                if (patternString.Length > pos)
                {
                    pos += PatternSeparator.Length; // skip pattern separator (two chars, to differentiate from "$" literal)
                    // The prefix is the literal text between the previous renderer's closing brace
                    // and this "${".
                    var prefix = patternString.Substring(start, pos - start - PatternSeparator.Length);
                    ConversionPattern conversionPattern = ExtractPattern(patternString, ref pos);
                    if (conversionPattern != null)
                    {
                        Debug.Assert(start <= pos);
                        // we have got a pattern and a prefix 
                        var layoutPattern = new LayoutPattern(conversionPattern, prefix);
                        list.AddLast(layoutPattern);
                    }
                    // Start advances even when the renderer is unknown, so that renderer's text is
                    // not part of the next prefix.
                    start = pos;
                }
            }
            // Every parsed list ends with a newline pattern marking the end of one entry.
            list.AddLast(new LayoutPattern(ConversionPattern.Newline));
            return list;
        }

        /// <summary>
        /// Checks whether the given patternstring is unique, i.e for each pattern the 
        /// number of elements is one. 
        /// </summary>
        public bool CheckPatternForUniqueness(string patternString)
        {
            if (string.IsNullOrEmpty(patternString))
                return false;

            var linkedLayoutPatterns = Parse(patternString);

            // A multi-word field is only separable if the next pattern has a non-blank prefix or
            // is the end of line; otherwise the pattern is ambiguous.
            LayoutPattern actual = linkedLayoutPatterns.First;
            while (actual != null)
            {
                bool terminator = false;
                if (!actual.IsLast)
                {

                    if (actual.Next.HasPrefix && actual.Next.Prefix.Trim().Length > 0)
                        terminator = true;
                    if (actual.Next.IsEOL)
                        terminator = true;

                }
                if (actual.ConversionPattern.MultiWord && !terminator)
                    return false;
                // The last node is reached with terminator false, so a multi-word field there
                // returns false.
                actual = actual.IsLast ? null : actual.Next;
            }
            return true;
        }

        /// <summary>
        /// Extract a pattern from patternString.
        /// </summary>
        private ConversionPattern ExtractPattern(string patternString, ref int pos)
        {
            // Nested braces are not supported: the first "}" ends the term, so
            // "${date:format=${x}}" breaks.
            var end = patternString.IndexOf(PatternTerminator, pos);
            if (end < 0)
            {
                // An unterminated "${" consumes the rest of the string so Parse stops looping.
                pos = patternString.Length;
                return null; // broken pattern syntax...
            }

            string patternTerm = patternString.Substring(pos, end - pos);
            // NLog escapes a colon inside an option value as "\:", e.g. "${date:format=HH\:mm}".
            var terms = Regex.Split(patternTerm, @"(?<!\\):");
            var patternName = terms[0].ToLowerInvariant();
            pos = end + 1;
            string item = null;
            var parameters = new StringDictionary();
            for (int i = 1; i < terms.Length; i++)
            {
                var keyValue = terms[i].Replace(@"\:", ":").Split('=');
                if (keyValue.Length == 2)
                {
                    parameters[keyValue[0]] = keyValue[1];
                    // Without an "item" key the last key=value option becomes the item, e.g.
                    // "${mdc:item=user}" gives "user".
                    item = keyValue[1]; // in NLog there is no generic param so we use this
                }
            }
            if (parameters.ContainsKey("item"))
                item = parameters["item"];

            Pattern patternType;
            if (_patternsMappings.TryGetValue(patternName, out patternType))
            {
                var conversionPattern = ConversionPattern.Get(patternType);

                if (item == null)
                    return conversionPattern;

                return new ConversionPattern(conversionPattern, item);
            }
            // Unknown renderer names give null and produce no pattern.
            return null;
        }
        #endregion
    }
}
