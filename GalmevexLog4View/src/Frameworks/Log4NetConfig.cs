using System.Xml.Linq;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// The appenders of a &lt;log4net&gt; configuration.
    /// </summary>
    internal class Log4NetConfig : LoggingFrameworkConfig
    {
        public Log4NetConfig(ILoggingFramework framework)
            : base(framework)
        {
        }

        protected override bool ReadAppenders()
        {
            // Clearing first keeps a repeated Load from holding appenders of an earlier file.
            Appenders.Clear();
            // Each appender element under the root becomes an AppenderNode keyed by its name, with
            // the type attribute as its type string.
            foreach (var node in RootConfigNode.Elements(Ns + "appender"))
            {
                var appender = new AppenderNode(this, node, (string)node.Attribute("type"));
                // Assigning by indexer lets a later appender with the same name replace an earlier
                // one.
                Appenders[appender.Name] = appender;
            }
            return true;
        }

        protected override XNamespace FrameworkNamespace
        {
            // log4net elements carry no namespace, so Load matches only unqualified root elements.
            get { return XNamespace.None; }
        }

        protected override string RootNodeAlias
        {
            get { return "log4net"; }
        }

        /// <summary>
        /// A pattern layout gives its conversion pattern; other layouts give ParserType.None.
        /// </summary>
        public override Layout CreateLayoutNode(XElement node)
        {
            // A text layout needs both a layout child and a conversionPattern inside it.
            var pattern = node.Element(Ns + "layout") == null ? null : node.Element(Ns + "layout").Element(Ns + "conversionPattern");
            return pattern == null
                ? new Layout(ParserType.None, FrameworkId)
                : new Layout(ParserType.Text, FrameworkId, (string)pattern.Attribute("value"));
        }
    }
}
