/*
 * Builds a database appender from an NLog target element, taking provider, command text and
 * connection string from its attributes and turning each parameter child into a database
 * parameter.
 */
using System.Xml.Linq;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.NLog
{
    /// <summary>
    /// Represents a NLog database target
    /// </summary>
    public class DbTargetNode : DbAppenderNode
    {
        public DbTargetNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
            DatabaseProvider = GetAttribute("dbProvider");
            var commandText = GetAttribute("commandText");
            ConnectionString = GetAttribute("connectionString");

            var mapping = new ParameterMapping(commandText);

            // Positions run 0, 1, 2 in document order over the parameter children in the target's
            // own namespace.
            int pos = 0;
            foreach (var paramNode in node.Elements(node.Name.Namespace + "parameter"))
            {
                Parameters.Add(new NLogDbAppenderParameter(config, paramNode, pos++, mapping));
            }
        }
    }
}
