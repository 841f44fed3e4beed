/*
 * Writes workflow log entries to System.Diagnostics trace sources named after the calling class.
 * The two extension overloads on ItemReferencesPlugin ignore the plugin and forward to the static
 * overloads. One static overload traces a text message at a chosen level, and the other traces an
 * exception as an Error event with its stack trace. Each entry is a comma-separated line holding
 * the process instance ID, local timestamp, managed thread ID, "Class|Method" and message, and the
 * LogType value becomes the event ID. Any exception thrown while building or tracing an entry is
 * caught and discarded.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace SourceCode.Workflow.LogExtensions
{
    internal static class Extensions
    {
        [DebuggerStepThrough]
        public static void LogMessage(this ItemReferencesPlugin plugin, int processInstanceID, LoggingData.CodeLocation codeLocation, string message, TraceLevel traceLevel, LogType logType)
        {
            // The plugin argument is not used; only the remaining arguments reach the static
            // overload.
            Extensions.LogMessage(processInstanceID, codeLocation, message, traceLevel, logType);
        }

        [DebuggerStepThrough]
        public static void LogMessage(this ItemReferencesPlugin plugin, int processInstanceID, LoggingData.CodeLocation codeLocation, Exception exception, LogType logType)
        {
            Extensions.LogMessage(processInstanceID, codeLocation, exception, logType);
        }

        [DebuggerStepThrough]
        public static void LogMessage(int processInstanceID, LoggingData.CodeLocation codeLocation, string message, TraceLevel traceLevel, LogType logType)
        {
            try
            {
                // The LoggingData object only supplies values for the text line; its Location and
                // Variables are not written out.
                var loggingData = new LoggingData(processInstanceID, DateTime.Now, codeLocation, logType, message, string.Empty, Thread.CurrentThread.ManagedThreadId, traceLevel);

                // A new TraceSource is created on each call, so the switch and listeners
                // configured for this class name decide whether anything is written.
                var traceSource = new TraceSource(codeLocation.ClassName);

                var text = string.Empty;

                // Only Warning, Info, Verbose and Error have cases; TraceLevel.Off matches none,
                // so nothing is traced for it.
                switch (traceLevel)
                {
                    case TraceLevel.Warning:
                        // Example: process 42 on thread 7 from class Mailer, method Send, with
                        // message "Sent" gives "42,<timestamp>,7,Mailer|Send,Sent".
                        text = $"{loggingData.ProcessInstanceID},{loggingData.DateTime},{loggingData.ThreadID},{codeLocation.ClassName + "|" + codeLocation.MethodName},{loggingData.Message}";
                        traceSource.TraceEvent(TraceEventType.Warning, (int)logType, text);
                        break;

                    case TraceLevel.Info:
                        text = $"{loggingData.ProcessInstanceID},{loggingData.DateTime},{loggingData.ThreadID},{codeLocation.ClassName + "|" + codeLocation.MethodName},{loggingData.Message}";
                        traceSource.TraceEvent(TraceEventType.Information, (int)logType, text);
                        break;

                    case TraceLevel.Verbose:
                        text = $"{loggingData.ProcessInstanceID},{loggingData.DateTime},{loggingData.ThreadID},{codeLocation.ClassName + "|" + codeLocation.MethodName},{loggingData.Message}";
                        traceSource.TraceEvent(TraceEventType.Verbose, (int)logType, text);
                        break;

                    case TraceLevel.Error:
                        text = $"{loggingData.ProcessInstanceID},{loggingData.DateTime},{loggingData.ThreadID},{codeLocation.ClassName + "|" + codeLocation.MethodName},{loggingData.Message}";
                        traceSource.TraceEvent(TraceEventType.Error, (int)logType, text);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        [DebuggerStepThrough]
        public static void LogMessage(int processInstanceID, LoggingData.CodeLocation codeLocation, Exception exception, LogType logType)
        {
            try
            {
                // A default CodeLocation is stored in LoggingData, while the codeLocation argument
                // still names the source and fills the text; a null exception throws here and is
                // swallowed, so nothing is logged.
                var loggingData = new LoggingData(processInstanceID, DateTime.Now, new LoggingData.CodeLocation(), logType, exception.Message, exception.StackTrace, Thread.CurrentThread.ManagedThreadId, TraceLevel.Error);

                var traceSource = new TraceSource(codeLocation.ClassName);

                // The stack trace is appended as a sixth field after the message.
                var text = $"{loggingData.ProcessInstanceID},{loggingData.DateTime},{loggingData.ThreadID},{codeLocation.ClassName + "|" + codeLocation.MethodName},{loggingData.Message},{loggingData.StackTrace}";

                traceSource.TraceEvent(TraceEventType.Error, (int)logType, text);
            }
            catch (Exception)
            {
            }
        }
    }
}
