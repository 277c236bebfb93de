/*
 * Argument checks that name the failing argument: null throws ArgumentNullException, and a null or
 * empty string throws ArgumentException.
 */
using System;

namespace Galmevex.Log4View.Utils
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);
        }

        public static void ArgumentNotNullOrEmptyString(string argument, string argumentName)
        {
            // Text made only of whitespace passes.
            if (string.IsNullOrEmpty(argument))
                throw new ArgumentException("The argument may not be null or empty.", argumentName);
        }
    }
}
