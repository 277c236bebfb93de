using System;

namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Debug(string message, Exception exception);
        void Info(string format, params object[] args);
        void Info(string message, Exception exception);
        void Warn(string format, params object[] args);
        void Warn(string message, Exception exception);
        void Error(string format, params object[] args);
        void Error(string message, Exception exception);
        void Fatal(string format, params object[] args);
        void Fatal(string message, Exception exception);

        /// <summary>
        /// Writes at any level, custom ones included; callerType is the class the message comes from.
        /// </summary>
        void Log(Type callerType, LogLevel level, string message);
    }
}
