using System;

namespace SourceCode.Management.SnapIns.Common
{
    /// <summary>
    /// Writes messages and exceptions to a log; callers may pass null through the static
    /// EventLogger helpers.
    /// </summary>
    public interface IEventLogger
    {
        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="message">The message.</param>
        void LogEvent(string message);

        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void LogEvent(Exception exception);

        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        void LogEvent(string message, Exception exception);
    }
}
