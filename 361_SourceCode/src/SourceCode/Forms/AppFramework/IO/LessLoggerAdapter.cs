using dotless.Core.Loggers;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework.IO
{
    /// <summary>
    /// Hands the LESS compiler's messages to the forms log, under the Less category.
    /// </summary>
    internal class LessLoggerAdapter : ILogger
    {
        public void Error(string message)
        {
            Logging.Instance.WriteToLog(LoggingCategoryType.Less, message, LogType.Error);
        }

        public void Info(string message)
        {
            Logging.Instance.WriteToLog(LoggingCategoryType.Less, message, LogType.Info);
        }
    }
}
