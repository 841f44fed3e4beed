/*
 * Adds error and debug logging extension methods that prefix each message with a fixed tag and
 * pass the Broker type's full name as the log source.
 */
using System;
using Logger = SourceCode.Logging.Logger;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Computed once and shared by both methods.
        /// </summary>
        private static readonly string _logSource = typeof(Broker).FullName;

        private const string MessagePrefix = "[RestBroker] ";

        /// <summary>
        /// Log an error message.
        /// </summary>
        public static void WriteError(this Logger logger, string message)
        {
            // Blank or whitespace-only messages return before the null check, so a null logger
            // goes unreported for them.
            if (string.IsNullOrWhiteSpace(message))
                return;

            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            logger.LogErrorMessage(_logSource, MessagePrefix + message);
        }

        /// <summary>
        /// Log a debug message.
        /// </summary>
        public static void WriteDebug(this Logger logger, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            logger.LogDebugMessage(_logSource, MessagePrefix + message);
        }
    }
}
