namespace Galmevex.Log4View.LogEmiter.FrameworkWrapper
{
    /// <summary>
    /// Properties of the messages of the current thread, in both frameworks.
    /// </summary>
    public static class ThreadContext
    {
        public static void Set(string key, object value)
        {
            log4net.ThreadContext.Properties[key] = value;
            NLog.MappedDiagnosticsContext.Set(key, value);
        }
    }
}
