/*
 * Replaces ${date} tokens with the current local time, formatted by the token's optional format
 * and culture arguments.
 */
using System;
using System.Globalization;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Represents a macro for all the occurences of ${date} in a nlog.config
    /// </summary>
    internal class DateMacro : Macro
    {
        public DateMacro()
            : base("date")
        {
        }

        protected override string ReplaceToken(Token token, string source)
        {
            var cultureName = token.Arguments["culture"];
            // Without a culture argument the current culture is used; an unknown culture name
            // makes the CultureInfo constructor throw.
            var culture = cultureName != null ? new CultureInfo(cultureName) : CultureInfo.CurrentCulture;
            var format = token.Arguments["format"];
            var date = format == null
                           ? DateTime.Now.ToString(culture)
                           : DateTime.Now.ToString(format, culture);
            return source.Replace(token.ToString(), date);
        }
    }
}
