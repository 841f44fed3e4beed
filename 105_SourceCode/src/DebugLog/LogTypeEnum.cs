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
    }
}
