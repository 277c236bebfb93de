using System;
using System.Globalization;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Represents a macro for all the occurences of ${shortdate} in a nlog.config
    /// </summary>
    internal class ShortdateMacro : Macro
    {
        public ShortdateMacro()
            : base("shortdate")
        {
        }

        protected override string ReplaceToken(Token token, string source)
        {
            // Invariant culture keeps the digits and separators fixed, e.g. "2024-03-05" form.
            var date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return source.Replace(token.ToString(), date);
        }
    }
}
