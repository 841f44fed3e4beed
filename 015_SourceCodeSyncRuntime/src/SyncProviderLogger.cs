/*
 * Passes a sync provider's info and error messages, with their source, unchanged to the host's
 * ILogger. The constructor rejects a null logger, so both methods can call it without checks.
 */
using System;
using SourceCode.Logging;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// Hands a provider's messages to the host server's logger.
    /// </summary>
    internal sealed class SyncProviderLogger : ISyncProviderLogger
    {
        private readonly ILogger _logger;

        public SyncProviderLogger(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void LogInfoMessage(string messageSource, string messageString)
        {
            _logger.LogInfoMessage(messageSource, messageString);
        }

        public void LogErrorMessage(string messageSource, string messageString)
        {
            _logger.LogErrorMessage(messageSource, messageString);
        }
    }
}
