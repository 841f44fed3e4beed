namespace SourceCode.DebugLog
{
    public enum LogTypeEnum
    {
        Information,
        Start,
        Trace,
        Debug,
        SqlData,
        Warning,
        Error,
        // The names the mail shape (270) writes its step traces and errors under.
        VERBOSE = Trace,
        ERROR = Error,
    }
}
