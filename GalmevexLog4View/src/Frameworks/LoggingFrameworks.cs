using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// The logging frameworks exported (MEF) by the assemblies beside this one.
    /// </summary>
    public static class LoggingFrameworks
    {
        private static readonly Lazy<IList<ILoggingFramework>> Frameworks = new Lazy<IList<ILoggingFramework>>(() =>
        {
            var folder = Path.GetDirectoryName(typeof(LoggingFrameworks).Assembly.Location);
            using (var catalog = new DirectoryCatalog(folder, "Galmevex.*.dll"))
            {
                return new CompositionContainer(catalog).GetExportedValues<ILoggingFramework>().ToList();
            }
        });

        /// <summary>
        /// The framework with that id (case is ignored), or null.
        /// </summary>
        public static ILoggingFramework Get(string frameworkId)
        {
            return Frameworks.Value.FirstOrDefault(f => string.Equals(f.FrameworkId, frameworkId, StringComparison.OrdinalIgnoreCase));
        }
    }
}
