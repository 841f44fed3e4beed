namespace Serilog.Enrichers
{
    /// <summary>
    /// LogSanitizer's URL helper, called on the URL.
    /// </summary>
    internal static class LogSanitizerExtensions
    {
        internal static string GetHostFromUrl(this string url)
        {
            return LogSanitizer.GetHostFromUrl(url);
        }
    }
}
