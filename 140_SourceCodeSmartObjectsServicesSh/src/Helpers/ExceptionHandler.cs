using System;
using System.Text;
using SourceCode.Logging;

namespace SourceCode.SmartObjects.Services.SharePoint.Helpers
{
    /// <summary>
    /// Exception Handling for Broker
    /// </summary>
    public class ExceptionHandler
    {
        public Exception Exception { get; private set; }
        public ExceptionHandler(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// Surface the error relied upon DataCollection for details
        /// </summary>
        /// <param name="processDataCollection">Include data collection processing. Default: true</param>
        /// <returns>New exception to surface</returns>
        public Exception SurfaceNewExceptionWithDataCollectionInfo(bool processDataCollection = true)
        {
            return SurfaceNewExceptionWithDataCollectionInfo(null, processDataCollection);
        }

        /// <summary>
        /// Surface the error relied upon DataCollection for details and inject the additional details provided
        /// </summary>
        /// <param name="additionalExceptionMessageDetails">Additional info to include</param>
        /// <param name="processDataCollection">Include data collection processing. Default: true</param>
        /// <returns>New exception to surface</returns>
        public Exception SurfaceNewExceptionWithDataCollectionInfo(string additionalExceptionMessageDetails, bool processDataCollection = true)
        {
            return ProcessException(additionalExceptionMessageDetails, processDataCollection);
        }

        /// <summary>
        /// Builds a new exception whose message is the original message, then the extra details,
        /// then one "key : value" line per Data entry; the original is kept as the inner exception.
        /// </summary>
        private Exception ProcessException(string additionalExceptionMessageDetails, bool processDataCollection = true)
        {
            // The original message is not followed by a line break, so the first appended line
            // sits on the same line as it; for example "Failed" plus "x" gives "Failedx".
            var expBuilder = new StringBuilder(Exception.Message);
            if (!string.IsNullOrEmpty(additionalExceptionMessageDetails))
            {
                expBuilder.AppendLine(additionalExceptionMessageDetails);
            }

            if (processDataCollection)
            {
                // Data values are formatted with their ToString(); a null value gives an empty
                // text after the colon.
                foreach (var dataKey in Exception.Data.Keys)
                {
                    expBuilder.AppendLine($"{dataKey} : {Exception.Data[dataKey]}");
                }
            }

            return new Exception(expBuilder.ToString(), Exception);
        }

        /// <summary>
        /// Log Exception to Host Server
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="logger">Logger</param>
        /// <param name="messageSource">Source Message</param>
        /// <param name="additionalMessage">Additional Message; Default: null</param>
        public static void LogExceptionToHostServer(Exception exception, ILogger logger, string messageSource = null, string additionalMessage = null)
        {
            // Null or empty sources fall back to a fixed source name so log entries are never
            // unlabelled.
            if (string.IsNullOrEmpty(messageSource))
            {
                messageSource = "SharePoint Broker";
            }

            if (string.IsNullOrEmpty(additionalMessage))
            {
                // The exception's ToString() already holds type, message and inner exceptions; the
                // stack trace is also logged at debug level below.
                logger.LogErrorMessage(messageSource, $"{exception}.");
            }
            else
            {
                logger.LogErrorMessage(messageSource, $"{exception}. Additional info: {additionalMessage}.");
            }
            
            logger.LogDebugMessage(messageSource, $"Stack Trace: {exception.StackTrace}");
        }

        /// <summary>
        /// Build Error String from Exception and Data Collection
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <returns>String</returns>
        public static string BuildErrorMessageFromExceptionAndDataCollection(Exception exception)
        {
            // Same layout as ProcessException with no extra details: Data lines follow the message
            // with no separating break.
            var expBuilder = new StringBuilder(exception.Message);
            foreach (var dataKey in exception.Data.Keys)
            {
                expBuilder.AppendLine($"{dataKey} : {exception.Data[dataKey]}");
            }

            return expBuilder.ToString();
        }
    }
}
