// Stand-in for CefSharp's log levels.
namespace CefSharp
{
    public enum LogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Disable = 99
    }
}
