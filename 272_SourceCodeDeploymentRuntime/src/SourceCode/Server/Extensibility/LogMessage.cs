/*
 * Internal log message codes for extensibility, numbered upward from 63000.
 */
#pragma warning disable 1591

namespace SourceCode.Server.Extensibility
{
    /// <summary>
    /// Logging messages between 63000-63099.
    /// </summary>
    internal enum LogMessage
    {
        Root = 63000,
        /// <summary>
        /// Members without a value count up from Root: Starting is 63001, and CompositionFailed is
        /// 63004.
        /// </summary>
        Starting,
        Started,
        StartFailed,
        CompositionFailed,
    }
}
#pragma warning restore 1591
