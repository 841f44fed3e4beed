/*
 * Helpers on model member sets and on PackageDeploymentManager: a case-insensitive lookup of a
 * member by name and namespace, and two trace writers. Each writer formats a session's log entry
 * as one comma-separated line and emits it through a TraceSource named PnDClient. The exception
 * overload always writes at error level and appends the stack trace as a sixth field.
 */
using System;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Collections;
using SourceCode.Hosting.Client.BaseAPI;
using System.Threading;
using System.Diagnostics;

namespace SourceCode.Deployment.Management
{
    public static class Extensions
    {
        /// <summary>
        /// Both Name and Namespace must match ignoring case. The first match in set order wins, and
        /// an empty set or no match gives null.
        /// </summary>
        public static T GetMember<T>(this ModelItemSet<T> members, string name, string ns)
            where T : MemberItemBase
        {
            return members.Where(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && x.Namespace.Equals(ns, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// The manager is only the extension target. The line holds session name, local time,
        /// thread id, ClassName|MethodName and message, and (int)operation becomes the trace event
        /// id.
        /// </summary>
        public static void LogMessage(this PackageDeploymentManager manager, string sessionName, LoggingData.CodeLocation codeLocation, string message, TraceLevel traceLevel, LoggingData.Operation operation)
        {
            LoggingData data = new LoggingData(DateTime.Now, codeLocation, message, sessionName, LoggingData.LogSource.PackageAndDeploy, string.Empty, Thread.CurrentThread.ManagedThreadId, traceLevel);
            TraceSource source = new TraceSource("PnDClient");
            string traceData = string.Empty;

            // Only Warning and Info are written. Error, Verbose and Off fall to the default branch
            // and emit nothing, so errors reach the trace only through the exception overload.
            switch (traceLevel)
            {
                case TraceLevel.Warning:
                    traceData = string.Format("{0},{1},{2},{3},{4}", data.SessionName, data.DateTime, data.ThreadID, codeLocation.ClassName+"|"+codeLocation.MethodName, data.Message);
                    source.TraceEvent(TraceEventType.Warning, (int)operation, traceData);
                    break;
                case TraceLevel.Info:
                    traceData = string.Format("{0},{1},{2},{3},{4}", data.SessionName, data.DateTime, data.ThreadID, codeLocation.ClassName + "|" + codeLocation.MethodName, data.Message);
                    source.TraceEvent(TraceEventType.Information, (int)operation, traceData);
                    break;
                default:
                    break;
            }
        }

        public static void LogMessage(this PackageDeploymentManager manager, string sessionName, LoggingData.CodeLocation codeLocation, Exception exception, LoggingData.Operation operation)
        {
            LoggingData data = new LoggingData(DateTime.Now, new LoggingData.CodeLocation(), exception.Message, sessionName, LoggingData.LogSource.PackageAndDeploy, exception.StackTrace, Thread.CurrentThread.ManagedThreadId, TraceLevel.Error);
            TraceSource source = new TraceSource("PnDClient");
            string traceData = string.Format("{0},{1},{2},{3},{4},{5}", data.SessionName, data.DateTime, data.ThreadID, codeLocation.ClassName + "|" + codeLocation.MethodName, data.Message, data.StackTrace);
            source.TraceEvent(TraceEventType.Error, (int)operation, traceData);
        }

    }
}
