using System.Collections.Generic;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// A logging framework whose configurations and pattern strings the viewer reads; found as a
    /// MEF export.
    /// </summary>
    public interface ILoggingFramework
    {
        /// <summary>
        /// The configuration in that file; null when it is not one of this framework.
        /// </summary>
        LoggingFrameworkConfig CreateConfiguration(string configFile);

        string FrameworkId { get; }
        IPatternstringParser PatternstringParser { get; }
        IEnumerable<string> XmlNamespaces { get; }
    }
}
