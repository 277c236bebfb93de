using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// log4net, whose "%" pattern strings the viewer's own columns use.
    /// </summary>
    [Export(typeof(ILoggingFramework))]
    public class Log4NetFramework : ILoggingFramework
    {
        /// <summary>
        /// Null when the file holds no log4net configuration.
        /// </summary>
        public LoggingFrameworkConfig CreateConfiguration(string configFile)
        {
            var config = new Log4NetConfig(this);
            return config.Load(configFile, false) ? config : null;
        }

        public string FrameworkId
        {
            get { return "log4net"; }
        }

        public IPatternstringParser PatternstringParser
        {
            get { return new Log4NetPatternstringParser(); }
        }

        public IEnumerable<string> XmlNamespaces
        {
            get { return new string[0]; }
        }
    }
}
