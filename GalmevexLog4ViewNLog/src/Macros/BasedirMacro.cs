using System;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Represents a macro for all the occurences of ${basedir} in a nlog.config
    /// </summary>
    internal class BasedirMacro : Macro
    {
        public BasedirMacro() : base("basedir")
        {
        }

        protected override string ReplaceToken(Token token, string source)
        {
            // This is the viewer's own base directory, not that of the application writing the
            // log.
            var basedir = AppDomain.CurrentDomain.BaseDirectory;
            return source.Replace(token.ToString(), basedir);
        }
    }
}
