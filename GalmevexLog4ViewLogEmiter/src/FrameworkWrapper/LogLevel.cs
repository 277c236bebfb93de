namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    /// <summary>
    /// A log level by name and by the log4net value that orders it.
    /// </summary>
    public class LogLevel
    {
        public LogLevel(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
