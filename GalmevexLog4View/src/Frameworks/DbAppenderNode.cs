/*
 * Adds the database settings and the list of parameters a database appender writes. The list is
 * created once and its contents are changed in place, while the properties have protected setters
 * for subclasses to fill.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// An appender that writes into a database table, one parameter per column.
    /// </summary>
    public class DbAppenderNode : AppenderNode
    {
        private readonly IList<DbAppenderParameter> _parameters = new List<DbAppenderParameter>();

        public DbAppenderNode(LoggingFrameworkConfig config, XElement node, string typeString)
            : base(config, node, typeString)
        {
        }

        public string DatabaseProvider { get; protected set; }
        public string ConnectionString { get; protected set; }
        public string DatabaseTable { get; protected set; }

        public IList<DbAppenderParameter> Parameters
        {
            get { return _parameters; }
        }
    }
}
