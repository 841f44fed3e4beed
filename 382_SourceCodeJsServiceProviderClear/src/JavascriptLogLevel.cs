namespace SourceCode.JsServiceProvider.Clearscript;

public static class JavascriptLogLevel
{
    public const string Trace = "trace";
    public const string Debug = "debug";
    public const string Warn = "warn";
    public const string Error = "error";
    public const string Info = "info";
    public const string Message = "message";

    /// <summary>
    /// Both names are ranked case-insensitively; an unknown name ranks -1, so an unknown level
    /// passes only when the minimum is also unknown, and any level passes an unknown minimum.
    /// </summary>
    public static bool IsAboveMinimumLevel(string level, string minimumLevel)
    {
        var levelRank = GetLevelRank(level);
        var minimumRank = GetLevelRank(minimumLevel);
        return levelRank >= minimumRank;
    }

    /// <summary>
    /// Maps level names to a rank so that log filtering uses a consistent numeric comparison instead of string comparison.
    /// Lower rank means finer‑grained verbosity (trace &lt; debug &lt; message &lt; info &lt; warn &lt; error), allowing "level at least minimum level" to be checked as e.g. levelRank &gt;= minimumRank.
    /// </summary>
    private static int GetLevelRank(string level)
    {
        // ToLowerInvariant throws on a null level, so callers must pass a name.
        return level.ToLowerInvariant() switch
        {
            Trace => 0,
            Debug => 1,
            Message => 2,
            Info => 3,
            Warn => 4,
            Error => 5,
            _ => -1
        };
    }
}
