using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Galmevex.Log4View.Utils.Logging;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// A logging framework's configuration file and the appenders it defines, by name.
    /// </summary>
    public abstract class LoggingFrameworkConfig
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly IDictionary<string, AppenderNode> _appenders = new Dictionary<string, AppenderNode>();

        protected LoggingFrameworkConfig(ILoggingFramework framework)
        {
            Framework = framework;
        }

        public ILoggingFramework Framework { get; private set; }

        public string FrameworkId
        {
            get { return Framework.FrameworkId; }
        }

        public string ConfigFile { get; private set; }

        public IDictionary<string, AppenderNode> Appenders
        {
            get { return _appenders; }
        }

        /// <summary>
        /// The framework's element, the file's root or inside an application's configuration.
        /// </summary>
        public XElement RootConfigNode { get; private set; }

        /// <summary>
        /// The namespace of the framework's elements in this file.
        /// </summary>
        public XNamespace Ns { get; private set; }

        /// <summary>
        /// Reads the file; false when it holds no configuration of this framework.
        /// </summary>
        public bool Load(string file, bool throwOnError)
        {
            try
            {
                ConfigFile = file;
                RootConfigNode = XDocument.Load(file).Descendants().FirstOrDefault(e =>
                    e.Name.LocalName == RootNodeAlias && (e.Name.Namespace == FrameworkNamespace || e.Name.Namespace == XNamespace.None));
                if (RootConfigNode == null)
                    return false;
                Ns = RootConfigNode.Name.Namespace;
                return ReadAppenders();
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not read configuration " + file, ex);
                if (throwOnError)
                    throw;
                return false;
            }
        }

        protected abstract bool ReadAppenders();

        protected abstract XNamespace FrameworkNamespace { get; }

        /// <summary>
        /// The local name of the framework's element.
        /// </summary>
        protected abstract string RootNodeAlias { get; }

        public abstract Layout CreateLayoutNode(XElement node);
    }
}
