/*
 * Writes each message to a log4net logger and an NLog logger of the same name, each only when
 * LogManager's matching switch is on. Every public method ends in Write. Write hands log4net its
 * level as it is and maps the numeric value to the nearest NLog level at or below it. The
 * custom-level Log call first looks its level up by name.
 */
using System;
using log4net.Core;
using NLogLevel = NLog.LogLevel;

namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    /// <summary>
    /// One named logger of log4net and of NLog. NLog gets the wrapper's level name and log4net's
    /// NDC as the event properties LevelName and NDC.
    /// </summary>
    internal class Logger : ILogger
    {
        private static readonly Type DeclaringType = typeof(Logger);
        private readonly log4net.ILog _log4net;
        private readonly NLog.Logger _nlog;

        public Logger(string name)
        {
            _log4net = log4net.LogManager.GetLogger(name);
            _nlog = NLog.LogManager.GetLogger(name);
        }

        public void Debug(string format, params object[] args)
        {
            Write(Level.Debug, Format(format, args), null);
        }

        public void Debug(string message, Exception exception)
        {
            Write(Level.Debug, message, exception);
        }

        public void Info(string format, params object[] args)
        {
            Write(Level.Info, Format(format, args), null);
        }

        public void Info(string message, Exception exception)
        {
            Write(Level.Info, message, exception);
        }

        public void Warn(string format, params object[] args)
        {
            Write(Level.Warn, Format(format, args), null);
        }

        public void Warn(string message, Exception exception)
        {
            Write(Level.Warn, message, exception);
        }

        public void Error(string format, params object[] args)
        {
            Write(Level.Error, Format(format, args), null);
        }

        public void Error(string message, Exception exception)
        {
            Write(Level.Error, message, exception);
        }

        public void Fatal(string format, params object[] args)
        {
            Write(Level.Fatal, Format(format, args), null);
        }

        public void Fatal(string message, Exception exception)
        {
            Write(Level.Fatal, message, exception);
        }

        public void Log(Type callerType, LogLevel level, string message)
        {
            // A level registered with log4net under this name is used; otherwise one is built from
            // the wrapper's value and name. The name is also passed on, so NLog shows it rather
            // than its mapped level.
            Write(_log4net.Logger.Repository.LevelMap[level.Name] ?? new Level(level.Value, level.Name), message, null, level.Name);
        }

        private static string Format(string format, object[] args)
        {
            // With no arguments the text is used as given, so braces in it are not read as format
            // items.
            return args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(Level level, string message, Exception exception, string levelName = null)
        {
            if (LogManager.UseLog4net)
                _log4net.Logger.Log(DeclaringType, level, message, exception);
            if (LogManager.UseNLog)
            {
                var logEvent = new NLog.LogEventInfo(ToNLog(level.Value), _nlog.Name, message) { Exception = exception };
                logEvent.Properties["LevelName"] = levelName ?? level.Name;
                // log4net's thread NDC stack is rendered to text so NLog layouts can show the same
                // context.
                logEvent.Properties["NDC"] = log4net.ThreadContext.Stacks["NDC"].ToString();
                _nlog.Log(DeclaringType, logEvent);
            }
        }

        private static NLogLevel ToNLog(int value)
        {
            // Thresholds run from high to low, so each value takes the first NLog level it
            // reaches. Emergency, above Fatal, maps to Fatal; Notice, between Info and Warn, maps
            // to Info. Anything under Debug, such as Trace or All, maps to Trace.
            if (value >= Level.Fatal.Value)
                return NLogLevel.Fatal;
            if (value >= Level.Error.Value)
                return NLogLevel.Error;
            if (value >= Level.Warn.Value)
                return NLogLevel.Warn;
            if (value >= Level.Info.Value)
                return NLogLevel.Info;
            return value >= Level.Debug.Value ? NLogLevel.Debug : NLogLevel.Trace;
        }
    }
}
