/*
 * Logging adapters that name the source as "source::method", pass the message id as a long and
 * turn every argument into a string, keeping nulls as null.
 */
using System;
using SourceCode.Logging;

namespace SourceCode.SocketService
{
    internal static class LogExtensions
    {
        public static void Log(this ILogger logger, string source, string method, LogMessage id, params object[] args)
        {
            var parms = new string[args.Length];
            for (var i = 0; i < args.Length; i++)
                parms[i] = (args[i] == null) ? null : args[i].ToString();
            logger.LogMessage(source + "::" + method, (long)id, parms);
        }

        public static void LogError(this ILogger logger, string source, string method, LogMessage id, Exception ex, params object[] args)
        {
            // Logs the innermost cause instead of any wrapping exception.
            ex = ex.GetBaseException() ?? ex;

            var parms = new string[args.Length];
            for (var i = 0; i < args.Length; i++)
                parms[i] = (args[i] == null) ? null : args[i].ToString();
            logger.LogExceptionMsg(source + "::" + method, (long)id, parms, ex);
        }

    }
}
