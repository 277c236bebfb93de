using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Core;

namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    /// <summary>
    /// Hands out loggers that write every message through log4net, NLog or both, as UseLog4net and
    /// UseNLog say.
    /// </summary>
    public static class LogManager
    {
        private static readonly List<LogLevel> Levels = new[]
            {
                Level.Off, Level.Emergency, Level.Fatal, Level.Alert, Level.Critical, Level.Severe, Level.Error, Level.Warn,
                Level.Notice, Level.Info, Level.Debug, Level.Fine, Level.Trace, Level.Finer, Level.Verbose, Level.Finest, Level.All
            }
            .Select(l => new LogLevel(l.Value, l.Name.Substring(0, 1) + l.Name.Substring(1).ToLowerInvariant())).ToList();

        public static bool UseLog4net { get; set; }
        public static bool UseNLog { get; set; }

        public static IEnumerable<LogLevel> AllLogLevels
        {
            get { lock (Levels) return Levels.ToList(); }
        }

        public static ILogger GetLogger(string name)
        {
            return new Logger(name);
        }

        public static ILogger GetLogger(Type type)
        {
            return new Logger(type.FullName);
        }

        /// <summary>
        /// Registers a custom level with log4net and with this wrapper; NLog writes it at the nearest
        /// lower level of its own, under the custom name.
        /// </summary>
        public static void AddNewLevel(int value, string name)
        {
            log4net.LogManager.GetRepository().LevelMap.Add(name, value);
            lock (Levels)
            {
                Levels.RemoveAll(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                Levels.Add(new LogLevel(value, name));
            }
        }

        /// <summary>
        /// The level of that name (case is ignored), or null.
        /// </summary>
        public static LogLevel GetLevel(string name)
        {
            lock (Levels) return Levels.FirstOrDefault(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
