namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    /// <summary>
    /// Properties of every message of the program, in both frameworks.
    /// </summary>
    public static class GlobalContext
    {
        public static void Set(string key, object value)
        {
            log4net.GlobalContext.Properties[key] = value;
            NLog.GlobalDiagnosticsContext.Set(key, value);
        }
    }
}
