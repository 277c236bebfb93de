/*
 * Builds a file appender from an NLog target element, expanding ${...} macros in its file names
 * and deciding from the archive attribute whether the log rolls.
 */
using System.IO;
using System.Xml.Linq;
using Galmevex.Log4View.Frameworks;
using Galmevex.Log4View.NLog.Macros;
using Galmevex.Log4View.Utils;

namespace Galmevex.Log4View.NLog
{
    /// <summary>
    /// Represents a NLog file target
    /// </summary>
    public class FileTargetNode : FileAppenderNode
    {
        public FileTargetNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
            var fileName = GetAttribute("fileName");
            Filename = Macro.Resolve(fileName);

            fileName = GetAttribute("archiveFileName");
            // With no archive name, the archive pattern becomes the bare file name plus ".*":
            // "logs/app.log" gives "app.log.*".
            if (!fileName.IsNullOrEmpty())
            {
                IsRolling = true;
                ArchiveFilename = Macro.Resolve(fileName);
            }
            else
                ArchiveFilename = Path.GetFileName(Filename) + ".*";
        }
    }
}
