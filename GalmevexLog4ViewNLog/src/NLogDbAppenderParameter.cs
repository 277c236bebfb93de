/*
 * Builds one database parameter from an NLog parameter element: its name is resolved through the
 * command-text mapping, and its parser and pattern come from the configuration's layout reading of
 * the same element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Galmevex.Log4View.Frameworks;

namespace Galmevex.Log4View.NLog
{
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
        Justification = "Checked via precondition if node is null")]
    public class NLogDbAppenderParameter : DbAppenderParameter
    {
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", MessageId = "System.ArgumentNullException.#ctor(System.String)",
            Justification = "Checked via precondition if node is null")]
        public NLogDbAppenderParameter(LoggingFrameworkConfig config,
            [JetBrains.Annotations.NotNull] XElement node, int position, ParameterMapping parameterMapping)
        {
            if (node == null || node.Name == null || node.Name.Namespace == null)
            {
                throw new ArgumentNullException("node");
            }

            // The element must carry a name attribute; without one, reading Value throws. The
            // mapping receives both this name and the element's position.
            var paramName = node.Attribute("name").Value;
            Name = parameterMapping.GetName(paramName, position);

            var layout = config.CreateLayoutNode(node);
            ParserType = layout.ParserType;
            ConversionPattern = layout.ConversionPattern;
        }
    }
}
