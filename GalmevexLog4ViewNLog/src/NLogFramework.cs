/*
 * Makes NLog support discoverable through a MEF export of ILoggingFramework, and creates
 * configurations from NLog files.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.NLog
{
    [Export(typeof(ILoggingFramework))]
    public class NLogFramework : ILoggingFramework
    {
        #region ILoggingFramework Members

        public LoggingFrameworkConfig CreateConfiguration(string configFile)
        {
            NLogConfig config = new NLogConfig(this);
            // A file that fails to load yields null rather than a half-read configuration.
            if (!config.Load(configFile, false))
                return null;

            return config;
        }

        public string FrameworkId
        {
            get { return "NLog"; }
        }

        public IPatternstringParser PatternstringParser
        {
            // Each read returns a new parser instance.
            get { return new PatternstringParser(); }
        }

        public IEnumerable<string> XmlNamespaces
        {
            // Reports no extra XML namespaces.
            get { return new string[0]; }
        }

        #endregion
    }
}
