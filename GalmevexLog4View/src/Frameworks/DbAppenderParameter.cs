using System.Data;

namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// A column a database appender writes, and the layout of its value.
    /// </summary>
    public class DbAppenderParameter
    {
        public DbAppenderParameter()
        {
            DbType = DbType.String;
        }

        public string Name { get; protected set; }
        public ParserType ParserType { get; protected set; }
        public string ConversionPattern { get; protected set; }
        public DbType DbType { get; protected set; }
    }
}
