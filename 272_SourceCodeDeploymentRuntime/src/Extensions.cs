namespace SourceCode.Deployment.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using SourceCode.ComponentModel;
    using static SourceCode.ComponentModel.LoggingData;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Data.Sql;
    using SourceCode.Deployment.Management;

    /// <summary>
    /// Extensions used by the Host
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Converts IEnumerable to an array of T, but allows a hint for the array initialization.
        /// The hint can improve efficiency when enumerable is a IQueryable that can be enumerated 
        /// multiple times, allowing for a single array instance to be returned. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="enumerable"></param>
        /// <param name="hint"></param>
        /// <returns></returns>
        public static T[] ToArray<T>(this IEnumerable<T> enumerable, int hint)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }
            // A hint of zero or less falls back to the ordinary ToArray with no cap.
            if (hint < 1)
            {
                return enumerable.ToArray();
            }
            var retVal = new T[hint];
            var i = 0;
            foreach (var item in enumerable)
            {
                if (i == retVal.Length)
                {
                    Array.Resize(ref retVal, retVal.Length * 2);
                }
                retVal[i++] = item;
            }
            if (i != retVal.Length)
            {
                Array.Resize(ref retVal, i);
            }
            return retVal;
        }

        /// <summary>
        /// Retrieve the property value defined on the input element
        /// </summary>
        /// <param name="ct"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetPropertyValue(this ComplexType ct, string name)
        {
            if (ct == null)
            {
                throw new ArgumentNullException("ct");
            }
            // Returns null when no property has that name; if several match, the first wins.
            return ct.Members.OfType<Property>().Where(property => property.Name == name).Select(property => property.GetValue()).FirstOrDefault();
        }

        #region Logging

        /// <summary>
        /// Log deployment operation message for the given session
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="sessionName">Session name</param>
        /// <param name="codeLocation">Structure of source code file and method name</param>
        /// <param name="message">Message to log</param>
        /// <param name="traceLevel">Trace level (verbosity)</param>
        /// <param name="operation"></param>
        public static void LogMessage(this SessionManager manager, string sessionName, LoggingData.CodeLocation codeLocation, string message, TraceLevel traceLevel = TraceLevel.Info, LoggingData.Operation operation = LoggingData.Operation.Null)
        {
            // Local time is used here, unlike the UTC times written to the database.
            LoggingData logData = new LoggingData(DateTime.Now,
                codeLocation,
                message,
                sessionName,
                LoggingData.LogSource.Deployment,
                string.Empty,
                System.Threading.Thread.CurrentThread.ManagedThreadId,
                traceLevel);

            TraceSource src = new TraceSource("PnDServer");
            string log = string.Empty;
            // Only Warning and Info are traced; other levels, including Error and Verbose, are
            // dropped silently.
            switch (traceLevel)
            {
                case TraceLevel.Warning:
                    log = string.Format("{0},{1},{2},{3},{4}",
                        logData.SessionName, logData.DateTime, logData.ThreadID,
                        codeLocation.ClassName + "|" + codeLocation.MethodName,
                        logData.Message);
                    src.TraceEvent(TraceEventType.Warning, (int)operation, log);
                    break;
                case TraceLevel.Info:
                    log = string.Format("{0},{1},{2},{3},{4}",
                        logData.SessionName, logData.DateTime, logData.ThreadID,
                        codeLocation.ClassName + "|" + codeLocation.MethodName,
                        logData.Message);
                    src.TraceEvent(TraceEventType.Information, (int)operation, log);
                    break;
                default:
                    // We only support warning and info.
                    break;
            }
        }

        /// <summary>
        /// Log deployment operation error message for the given session
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="sessionName">Session name</param>
        /// <param name="codeLocation">Structure of source code file and method name</param>
        /// <param name="exception">Exception to log</param>
        /// <param name="operation">The logged operation</param>
        public static void LogMessage(this SessionManager manager, string sessionName, LoggingData.CodeLocation codeLocation, Exception exception, LoggingData.Operation operation)
        {

            // The passed code location is used only in the formatted line; the LoggingData gets an
            // empty one.
            LoggingData logData = new LoggingData(DateTime.Now,
                new LoggingData.CodeLocation(),
                exception.Message,
                sessionName,
                LoggingData.LogSource.Deployment,
                exception.StackTrace,
                System.Threading.Thread.CurrentThread.ManagedThreadId,
                TraceLevel.Error);

            TraceSource src = new TraceSource("PnDServer");
            // The stack trace is appended as a sixth comma-separated field; commas inside the
            // message or trace make the fields ambiguous.
            string log = string.Format("{0},{1},{2},{3},{4},{5}",
                logData.SessionName, logData.DateTime, logData.ThreadID,
                codeLocation.ClassName + "|" + codeLocation.MethodName,
                logData.Message, logData.StackTrace);
            src.TraceEvent(TraceEventType.Error, (int)operation, log);


        }

        #endregion
    }
}
