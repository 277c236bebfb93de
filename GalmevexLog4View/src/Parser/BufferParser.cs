using System;
using System.Globalization;
using Galmevex.Log4View.Message;
using Galmevex.Log4View.Utils.Collections;

namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// Splits one text value into the fields of a layout: each field starts behind its prefix and
    /// ends at the next field's prefix, at the next blank when the next field has none, or at the
    /// end of the text.
    /// </summary>
    public class BufferParser : IElementParser
    {
        private readonly CultureInfo _culture;
        private readonly LinkedNodeList<LayoutPattern> _patterns;

        /// <param name="culture">Culture of numbers and dates in the text; null for the current one.</param>
        /// <param name="patterns">The layout.</param>
        public BufferParser(CultureInfo culture, LinkedNodeList<LayoutPattern> patterns)
        {
            _culture = culture ?? CultureInfo.CurrentCulture;
            _patterns = patterns;
        }

        public void Parse(object content, LogMessage msg)
        {
            if (content == null || content is DBNull)
                return;
            var text = Convert.ToString(content, _culture);
            var pos = 0;
            foreach (var pattern in _patterns)
            {
                if (pattern.IsEOL)
                    break;
                if (pattern.HasPrefix)
                {
                    var start = text.IndexOf(pattern.Prefix, pos, StringComparison.Ordinal);
                    if (start < 0)
                        break;
                    pos = start + pattern.Prefix.Length;
                }
                var next = pattern.Next;
                int end;
                if (next == null || (next.IsEOL && !next.HasPrefix))
                    end = text.Length;
                else if (next.HasPrefix)
                    end = text.IndexOf(next.Prefix, pos, StringComparison.Ordinal);
                else
                    end = text.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }, pos);
                if (end < 0)
                    end = text.Length;
                new ElementParser(pattern).Parse(text.Substring(pos, end - pos).Trim(), msg);
                pos = end;
            }
        }
    }
}
