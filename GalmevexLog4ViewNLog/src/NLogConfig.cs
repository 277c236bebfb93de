/*
 * Reads an NLog configuration into the framework-neutral appender and layout model. ReadAppenders
 * walks the target elements under targets, picks a node class from each target's xsi:type, and
 * stores the result by name; the target nodes call back into CreateLayoutNode to learn how their
 * output is laid out. Layout comes from a typed layout child, else from a layout attribute, else
 * none.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Galmevex.Log4View.App;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.Utils.Logging;

namespace Galmevex.Log4View.NLog
{
    /// <summary>
    /// Loads Configuration from a NLog file.
    /// </summary>
    internal class NLogConfig : LoggingFrameworkConfig
    {
        private static readonly Galmevex.Log4View.Utils.Logging.ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";
        

        public NLogConfig(ILoggingFramework framework)
            : base(framework)
        {
        }

        /// <summary>
        /// Returns false only when there is no targets element; a target that fails to build is
        /// logged and skipped, so true can come with fewer appenders than targets.
        /// </summary>
        protected override bool ReadAppenders()
        { // in NLog is call target, not appender

            // Cleared first so that appenders from an earlier read are not kept.
            Appenders.Clear();

            XElement targetsNode = RootConfigNode.Element(Ns + "targets");
            if (targetsNode == null)
                return false;

            var targetNodes = targetsNode.Elements(Ns + "target");
            foreach (var node in targetNodes)
            {
                try
                {
                    var typeAttr = node.Attribute(_xsi + "type");
                    var typeName = typeAttr == null ? null : typeAttr.Value;
                    if (String.IsNullOrEmpty(typeName))
                        throw new Log4ViewException("'target' element has invalid type");

                    // Only the part before the first comma selects the class, case-insensitively:
                    // "File, NLog" selects "file". The full type string is still passed to the
                    // node.
                    var typeNames = typeName.Split(',');
                    var targetName = typeNames[0].ToLowerInvariant();
                    var newTarget = CreateTargetNode(targetName, node, typeName);
                    if (newTarget != null)
                        Appenders.Add(newTarget.Name, newTarget);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex); //continue
                }
            }
            return true;
        }

        protected override XNamespace FrameworkNamespace
        {
            get { return "http://www.nlog-project.org/schemas/NLog.xsd"; }
        }

        protected override string RootNodeAlias
        {
            get { return "nlog"; } // default for nlog
        }

        private AppenderNode CreateTargetNode(string appenderName, XElement node, string typeString)
        {
            switch (appenderName)
            {
                case "database":
                    return new DbTargetNode(this, node, typeString);

                case "file":
                    return new FileTargetNode(this, node, typeString);

                case "network":
                    return new NetworkTargetNode(this, node, typeString);

                // Any other target type still becomes a plain appender node, so unknown targets
                // are listed rather than dropped.
                default:
                    return new AppenderNode(this, node, typeString);
            }
        }

        public override Layout CreateLayoutNode(XElement node)
        {
            // A layout child with an xsi:type wins; a layout child without a type falls through to
            // the layout attribute.
            XElement layoutNode = node.Element(Ns + "layout");
            if (layoutNode != null)
            {
                var typeAttr = layoutNode.Attribute(_xsi + "type");
                var typeName = typeAttr == null ? null : typeAttr.Value.ToLowerInvariant();
                if (!String.IsNullOrEmpty(typeName))
                    return CreateLayoutByType(typeName);
            }

            var layoutAttr = node.Attribute("layout");
            if (layoutAttr != null)
            {
                var param = layoutAttr.Value.ToLowerInvariant().Split(':');
                // The log4jxmlevent check uses a lowercased copy, while the text layout keeps the
                // attribute value in its original case.
                if (param[0].StartsWith("${log4jxmlevent"))
                    return new Layout(ParserType.LogEvent, FrameworkId, null);

                return new Layout(ParserType.Text, FrameworkId, layoutAttr.Value);
            }

            return new Layout(ParserType.None, FrameworkId);
        }


        private Layout CreateLayoutByType(string typeString)
        {
            // Only log4jxmleventlayout is recognized; any other layout type gives no parser.
            var typeNames = typeString.Split(',');
            string typeName = typeNames[0].ToLowerInvariant();
            switch (typeName)
            {
                case "log4jxmleventlayout":
                    return new Layout(ParserType.LogEvent, FrameworkId);
                default:
                    return new Layout(ParserType.None, FrameworkId);
            }
        }
    }
}
