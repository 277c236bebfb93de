/*
 * Exception whose message is the format string as is when no arguments are given, else
 * string.Format of them.
 */
using System;

namespace Galmevex.Log4View.App
{
    public class Log4ViewException : ApplicationException
    {
        public Log4ViewException(string format, params object[] args)
            : base(args.Length == 0 ? format : string.Format(format, args))
        {
        }
    }
}
