using System.Xml.Linq;

namespace Galmevex.Log4View.Frameworks
{
    public class FileAppenderNode : AppenderNode
    {
        public FileAppenderNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
        }

        public string Filename { get; protected set; }

        /// <summary>
        /// Whether the file is rolled over into archive files.
        /// </summary>
        public bool IsRolling { get; protected set; }

        public string ArchiveFilename { get; protected set; }
    }
}
