/*
 * Wraps one appender element of a parsed configuration and reads its attributes, falling back to
 * defaults when they are absent. The constructor keeps the element, reads its name and asks the
 * owning configuration to build the Layout, so each framework's configuration decides how layouts
 * are read.
 */
using System.Xml;
using System.Xml.Linq;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// One appender (NLog: target) of a logging framework's configuration.
    /// </summary>
    public class AppenderNode
    {
        public AppenderNode(LoggingFrameworkConfig config, XElement node, string typeString)
        {
            Config = config;
            Node = node;
            TypeString = typeString;
            // Name is null when the element has no name attribute.
            Name = GetAttribute("name");
            Layout = config.CreateLayoutNode(node);
        }

        public LoggingFrameworkConfig Config { get; private set; }
        public XElement Node { get; private set; }
        public string TypeString { get; private set; }
        public string Name { get; private set; }
        public Layout Layout { get; protected set; }

        /// <summary>
        /// The attribute's value, or null.
        /// </summary>
        public string GetAttribute(string name)
        {
            var attribute = Node.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            return GetAttribute(name) ?? defaultValue;
        }

        public bool GetAttributeBool(string name, bool defaultValue)
        {
            var value = GetAttribute(name);
            // Lower-casing lets "True" or "FALSE" parse, since XmlConvert takes only true, false,
            // 1 and 0; other text throws FormatException instead of giving the default.
            return value == null ? defaultValue : XmlConvert.ToBoolean(value.ToLowerInvariant());
        }

        public int GetAttributeInt(string name, int defaultValue)
        {
            var value = GetAttribute(name);
            // Only an absent attribute gives the default; text that is not an integer throws.
            return value == null ? defaultValue : XmlConvert.ToInt32(value);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
