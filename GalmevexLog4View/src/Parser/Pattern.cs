namespace Galmevex.Log4View.Parser
{
    /// <summary>
    /// The parts of a layout that a pattern string can name, whatever the logging framework.
    /// </summary>
    public enum Pattern
    {
        Date,
        UtcDate,
        Timestamp,
        Ticks,
        Exception,
        StackTrace,
        MachineName,
        Identity,
        UserName,
        WindowsIdentity,
        Level,
        Logger,
        Message,
        Newline,
        MappedContext,
        NestedContext,
        EventContext,
        ProcessName,
        ProcessId,
        AppDomain,
        ThreadName,
        ThreadId,
        Type,
        Class,
        Method,
        File,
        Line,
        Callsite,
        PerformanceCounter
    }
}
