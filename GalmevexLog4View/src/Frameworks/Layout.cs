namespace Galmevex.Log4View.Frameworks
{
    /// <summary>
    /// How an appender writes its messages: the parser type and, for text, the pattern string.
    /// </summary>
    public class Layout
    {
        public Layout(ParserType parserType, string frameworkId, string conversionPattern = null)
        {
            ParserType = parserType;
            FrameworkId = frameworkId;
            ConversionPattern = conversionPattern;
        }

        public ParserType ParserType { get; private set; }
        public string FrameworkId { get; private set; }
        public string ConversionPattern { get; private set; }
    }
}
