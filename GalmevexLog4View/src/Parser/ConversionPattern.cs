using System.Collections.Generic;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// One pattern of a layout, with the item it names (e.g. the key of a context property).
    /// </summary>
    public class ConversionPattern
    {
        /// <summary>
        /// Fields whose values may hold blanks, so they can only be told apart by a separator.
        /// </summary>
        private static readonly HashSet<Pattern> MultiWordPatterns = new HashSet<Pattern>
        {
            Pattern.Date, Pattern.UtcDate, Pattern.Message, Pattern.Exception, Pattern.StackTrace, Pattern.ThreadName,
            Pattern.MappedContext, Pattern.NestedContext, Pattern.EventContext
        };

        private static readonly Dictionary<Pattern, ConversionPattern> Patterns = new Dictionary<Pattern, ConversionPattern>();

        public static readonly ConversionPattern Newline = Get(Pattern.Newline);

        private ConversionPattern(Pattern pattern)
        {
            Pattern = pattern;
            MultiWord = MultiWordPatterns.Contains(pattern);
        }

        public ConversionPattern(ConversionPattern conversionPattern, string item)
        {
            Pattern = conversionPattern.Pattern;
            MultiWord = conversionPattern.MultiWord;
            Item = item;
        }

        public Pattern Pattern { get; private set; }

        public string Item { get; private set; }

        public bool MultiWord { get; private set; }

        public static ConversionPattern Get(Pattern pattern)
        {
            lock (Patterns)
            {
                ConversionPattern conversionPattern;
                if (!Patterns.TryGetValue(pattern, out conversionPattern))
                    Patterns.Add(pattern, conversionPattern = new ConversionPattern(pattern));
                return conversionPattern;
            }
        }

        public override string ToString()
        {
            return Item == null ? Pattern.ToString() : Pattern + "{" + Item + "}";
        }
    }
}
