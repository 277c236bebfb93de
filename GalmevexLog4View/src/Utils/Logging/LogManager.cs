/*
 * Gives each class an ILogger backed by a log4net logger named after the calling class, which is
 * found from the call stack. The private Logger forwards every call to log4net. For the params
 * overloads it formats the text only when the level is enabled.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace Galmevex.Log4View.Utils.Logging
{
    /// <summary>
    /// Hands out loggers that write through log4net.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Without inlining, this method keeps its own stack frame, so frame 1 is its caller and
        /// that method's declaring type names the logger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            return new Logger(log4net.LogManager.GetLogger(new StackFrame(1, false).GetMethod().DeclaringType));
        }

        private class Logger : ILogger
        {
            private readonly ILog _log;

            public Logger(ILog log)
            {
                _log = log;
            }

            private static string Format(string message, object[] args)
            {
                // With no arguments the message is used as given, so braces in plain text are not
                // taken as format items.
                return args.Length == 0 ? message : string.Format(message, args);
            }

            public void Debug(string message, params object[] args)
            {
                // The level is checked first so the message is formatted only when it will be
                // written.
                if (_log.IsDebugEnabled) _log.Debug(Format(message, args));
            }

            public void Debug(string message, Exception exception)
            {
                _log.Debug(message, exception);
            }

            public void Info(string message, params object[] args)
            {
                if (_log.IsInfoEnabled) _log.Info(Format(message, args));
            }

            public void Info(string message, Exception exception)
            {
                _log.Info(message, exception);
            }

            public void Warn(string message, params object[] args)
            {
                if (_log.IsWarnEnabled) _log.Warn(Format(message, args));
            }

            public void Warn(string message, Exception exception)
            {
                _log.Warn(message, exception);
            }

            public void Error(string message, params object[] args)
            {
                if (_log.IsErrorEnabled) _log.Error(Format(message, args));
            }

            public void Error(string message, Exception exception)
            {
                _log.Error(message, exception);
            }

            public void Error(Exception exception)
            {
                // The exception's own message becomes the log message.
                _log.Error(exception.Message, exception);
            }
        }
    }
}
