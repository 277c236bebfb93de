namespace Galmevex.Log4View
{
    /// <summary>
    /// How a receiver or a column value is parsed. The importers and the configuration control
    /// set the aliases at the end; each one names the parser that handles it.
    /// </summary>
    public enum ParserType
    {
        None,
        Ignore,
        Pattern,
        TimeStamp,
        Exception,
        Db,
        LogEvent,

        Text = Pattern,
        DateTime = TimeStamp,
        Date = TimeStamp,
        Integer = Ignore
    }
}
