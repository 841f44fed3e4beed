using System.Diagnostics;

namespace SourceCode.DebugLog
{
    /// <summary>
    /// Writes debug entries, tagged with a filter name and method, to the trace listeners. A secure
    /// entry may hold personal data (addresses, names), so its text is left out.
    /// </summary>
    public class DebugLogger
    {
        public static readonly DebugLogger Instance = new DebugLogger();

        public void WriteToLog(string filterName, string method, string message, LogTypeEnum logType = LogTypeEnum.Information, bool secure = false)
        {
            if (Trace.Listeners.Count == 0)
                return;
            Trace.WriteLine(string.Format("[{0}] {1}.{2}: {3}", logType, filterName, method, secure ? "(hidden)" : message));
        }
    }
}
