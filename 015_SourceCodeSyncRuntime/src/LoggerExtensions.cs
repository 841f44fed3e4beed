using System;
using System.Runtime.CompilerServices;
using SourceCode.Logging;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// Runs a piece of the sync runtime between a start and a stop entry in the host's log, with an
    /// error entry for what it throws.
    /// </summary>
    internal static class LoggerExtensions
    {
        /// <summary>
        /// With rethrow false the failure is only logged, as for the timer's schedule checks, which
        /// have no caller to hand it to.
        /// </summary>
        public static void LogMethodExecution(this ILogger logger, Action action, string messageSource, bool rethrow = true, [CallerMemberName] string methodName = "")
        {
            try
            {
                logger?.LogDebugMessage(messageSource, methodName + " started.");
                action();
            }
            catch (Exception ex)
            {
                logger?.LogErrorMessage(messageSource, methodName + " failed: " + ex);
                if (rethrow)
                {
                    throw;
                }
            }
            finally
            {
                logger?.LogDebugMessage(messageSource, methodName + " completed.");
            }
        }
    }
}
