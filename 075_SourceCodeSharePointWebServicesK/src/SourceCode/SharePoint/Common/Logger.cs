/*
 * Wraps a logger taken from the assembly referenced under the sp alias. Each call chooses a log
 * source from its source type and forwards the message to that logger, and Dispose releases the
 * wrapped logger.
 */
extern alias sp;
using System;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Common
{
    /// <summary>
    /// The web services' logger: writes through the SharePoint logger, the web service areas under
    /// the web services' log source and the rest under the SharePoint one.
    /// </summary>
    public class Logger : IDisposable
    {
        /// <summary>
        /// Created together with this object and owned by it.
        /// </summary>
        private readonly sp::SourceCode.SharePoint.Utilities.Logger _logger = new sp::SourceCode.SharePoint.Utilities.Logger();

        private static LogSourceTypes GetSource(SourceTypes sourceType)
        {
            // WebServices and WS both map to the web services source; every other source type goes
            // to the general SharePoint one.
            return (sourceType == SourceTypes.WebServices || sourceType == SourceTypes.WS) ? LogSourceTypes.K2SharePointWebServices : LogSourceTypes.K2SharePoint;
        }

        public void LogInformation(SourceTypes sourceType, string method, string message)
        {
            _logger.LogInformation(GetSource(sourceType), method, message);
        }

        public void LogWarning(SourceTypes sourceType, string method, string message)
        {
            _logger.LogWarning(GetSource(sourceType), method, message);
        }

        public void LogWarning(SourceTypes sourceType, string message)
        {
            _logger.LogWarning(GetSource(sourceType), message);
        }

        public void LogError(SourceTypes sourceType, string message)
        {
            _logger.LogError(GetSource(sourceType), message);
        }

        public void LogError(SourceTypes sourceType, string method, string message)
        {
            // The method name is folded into the text, so LogError(WS, "Save", "failed") logs
            // "Save: failed".
            _logger.LogError(GetSource(sourceType), method + ": " + message);
        }

        public void Dispose()
        {
            _logger.Dispose();
        }
    }
}
