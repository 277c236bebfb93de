using Galmevex.Log4View.Utils.Collections;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// A conversion pattern and the literal text (prefix) in front of it in the layout.
    /// </summary>
    public class LayoutPattern : LinkedNode<LayoutPattern>
    {
        public LayoutPattern(ConversionPattern conversionPattern, string prefix = null)
        {
            ConversionPattern = conversionPattern;
            Prefix = prefix;
        }

        public ConversionPattern ConversionPattern { get; private set; }

        public string Prefix { get; private set; }

        public bool HasPrefix
        {
            get { return !string.IsNullOrEmpty(Prefix); }
        }

        /// <summary>
        /// The end of one log entry.
        /// </summary>
        public bool IsEOL
        {
            get { return ConversionPattern.Pattern == Pattern.Newline; }
        }

        public override string ToString()
        {
            return Prefix + ConversionPattern;
        }
    }
}
