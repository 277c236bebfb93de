/*
 * Replaces ${specialfolder} tokens with the path of a system special folder, optionally extended
 * by dir and file arguments.
 */
using System;
using System.IO;

namespace Galmevex.Log4View.NLog.Macros
{
    /// <summary>
    /// Represents a macro for all the occurences of ${specialfolder} in a nlog.config
    /// </summary>
    internal class SpecialFolderMacro : Macro
    {
        public SpecialFolderMacro()
            : base("specialfolder")
        {
        }

        protected override string ReplaceToken(Token token, string source)
        {
            var folderName = token.Arguments["folder"];
            Environment.SpecialFolder specialFolder;
            // The folder argument must name an Environment.SpecialFolder member; if it is absent
            // or does not parse, the token is left untouched. Example: folder=ApplicationData,
            // dir=App, file=log.txt gives that folder combined with App, then log.txt.
            if (folderName != null && Enum.TryParse(folderName, out specialFolder))
            {
                var specialFile = Environment.GetFolderPath(specialFolder);

                var dir = token.Arguments["dir"];
                if (dir != null)
                    specialFile = Path.Combine(specialFile, dir);

                var file = token.Arguments["file"];
                if (file != null)
                    specialFile = Path.Combine(specialFile, file);

                source = source.Replace(token.ToString(), specialFile);
            }
            return source;
        }
    }
}
