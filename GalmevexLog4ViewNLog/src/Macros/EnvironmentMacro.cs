using System;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Represents a macro for all the occurences of ${environment} in a nlog.config
    /// </summary>
    internal class EnvironmentMacro : Macro
    {
        public EnvironmentMacro()
            : base("environment")
        {
        }

        protected override string ReplaceToken(Token token, string source)
        {
            // Without a variable argument the token is left in the path unchanged.
            var variable = token.Arguments["variable"];
            if (variable != null)
            {
                var envStr = Environment.GetEnvironmentVariable(variable);
                source = source.Replace(token.ToString(), envStr);
            }

            return source;
        }
    }
}
