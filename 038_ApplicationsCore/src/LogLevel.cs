namespace Applications.Core
{
    /// <summary>
    /// After None, values rise from most severe to most verbose.
    /// </summary>
    public enum LogLevel
    {
        None,
        Critical,
        Error,
        Warning,
        Information,
        Debug,
        Trace
    }
}
