/*
 * Expands ${id:key=value} tokens in configuration strings. Resolve runs the text through each
 * registered macro in list order, each macro feeding its result to the next. A macro's Replace
 * repeatedly finds its own token, parses it into a Token holding the key=value arguments, and
 * hands it to the subclass's ReplaceToken, which substitutes the text. The macro list is created
 * on first access and shared statically.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Base class for macros
    /// </summary>
    public abstract class Macro
    {
        public static IEnumerable<Macro> Macros
        {
            get
            {
                return _macros ?? (_macros = new List<Macro>
                    {
                        new DateMacro(), new ShortdateMacro(), new BasedirMacro(), new EnvironmentMacro(),
                        new SpecialFolderMacro()
                    });
            }
        }

        public static string Resolve(string raw)
        {
            // Each macro sees the output of the previous one, so a replacement that itself
            // contains ${...} can be expanded by a later macro in the list.
            return Macros.Aggregate(raw, (current, macro) => macro.Replace(current));
        }

        private readonly string _id;
        private string Replace(string source)
        {
            var start = 0;
            Token token;
            while ((token = Parse(source, ref start)) != null)
            {
                var length = source.Length;
                // Every occurrence of the token is replaced at once, each by the same text.
                var occurrences = source.Split(new[] { token.ToString() }, StringSplitOptions.None).Length - 1;
                source = ReplaceToken(token, source);
                // The search resumes behind the replaced text, wherever the replacement moved it.
                start += (source.Length - length) / occurrences;
            }
            return source;
        }

        private Token Parse(string source, ref int startPos)
        {
            if (startPos < source.Length)
            {
                var pos = source.IndexOf("${" + _id, startPos);
                if (pos > -1)
                {
                    var end = source.IndexOf("}", pos);
                    if (end > -1)
                    {
                        startPos = end + 1;
                        return new Token(source.Substring(pos, startPos - pos));
                    }
                }
                // No further token, or an opening without a closing brace, ends the scan by moving
                // the start to the end.
                startPos = source.Length;
            }
            return null;
        }

        private static IList<Macro> _macros;

        protected Macro(string macroId)
        {
            var ids = macroId.Split(':');
            if (ids.Length < 1) throw new ArgumentNullException("macroId");
            _id = ids[0];
        }

        protected abstract string ReplaceToken(Token token, string source);

        protected class Token
        {
            private readonly string _string;
            private readonly StringDictionary _arguments = new StringDictionary();
            public StringDictionary Arguments
            {
                get { return _arguments; }
            }
            public Token(string source)
            {
                _string = source;
                // "${date:format=yyyy:culture=de}" yields the arguments format=yyyy and
                // culture=de; terms without exactly one '=' are skipped, and the first term, the
                // macro id, is never an argument.
                source = source.TrimEnd('}');
                var terms = source.Split(':');

                for (var i = 1; i < terms.Length; i++)
                {
                    var keyValue = terms[i].Split('=');
                    if (keyValue.Length == 2)
                    {
                        _arguments.Add(keyValue[0], keyValue[1]);
                    }
                }
            }

            public override string ToString()
            {
                return _string;
            }
        }
    }
}
