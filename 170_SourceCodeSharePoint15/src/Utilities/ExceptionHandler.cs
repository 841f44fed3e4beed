using System;
using System.Linq;
using System.Text;
using SourceCode.Logging;

namespace SourceCode.SharePoint15.Utilities
{
  /// <summary>
  /// Wraps one exception so its message can be resurfaced together with the entries in its Data
  /// dictionary.
  /// </summary>
  public class ExceptionHandler
  {
    public Exception Exception
    {
      get; private set;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="exception">The Original Exception Received</param>
    public ExceptionHandler(Exception exception)
    {
      Exception = exception;
    }

    /// <summary>
    /// Surface a new exception to the caller recursively 
    /// based on the DataCollection contents
    /// </summary>
    /// <param name="processDataCollection">
    /// Optional value for processing the exceptions data collection first.
    /// </param>
    /// <returns>
    /// Surfaces a new exception to the caller based on orignal exception details and optional
    /// recursively processed exception data contents
    /// </returns>
    public Exception SurfaceNewExceptionWithDataCollectionInfo(bool processDataCollection = true)
    {
      return SurfaceNewExceptionWithDataCollectionInfo(null, processDataCollection);
    }

    /// <summary>
    /// Surface a new exception to the caller recursively 
    /// based on the DataCollection contents
    /// </summary>
    /// <param name="additionalExceptionMessageDetails">
    /// Optional value you can pass to provide additional information/context to the exception surfaced.
    /// </param>
    /// <param name="processDataCollection">
    /// Optional value for processing the exceptions data collection first.
    /// Process data collection as its own exception message,chain to exception being surfaced, 
    /// issues with data collection could have caused issues in the original exception
    /// </param>
    /// <returns>
    /// Surfaces a new exception to the caller based on orignal exception details and optional
    /// recursively processed exception data contents
    /// </returns>
    public Exception SurfaceNewExceptionWithDataCollectionInfo(string additionalExceptionMessageDetails, bool processDataCollection = true)
    {
      return ProcessException(additionalExceptionMessageDetails, processDataCollection);
    }

    /// <summary>
    /// The original exception becomes InnerException, so its stack trace is kept.
    /// </summary>
    private Exception ProcessException(string additionalExceptionMessageDetails, bool processDataCollection = true)
    {
      // No line break follows the original message, so the first appended line is joined directly
      // to it.
      var exceptionMessage = new StringBuilder(Exception.Message);

      if (!string.IsNullOrEmpty(additionalExceptionMessageDetails))
      {
        exceptionMessage.AppendLine(additionalExceptionMessageDetails);
      }

      if (processDataCollection)
      {
        foreach (var key in Exception.Data.Keys)
        {
          // Each Data entry becomes a "key : value" line, for example "Code : 42".
          exceptionMessage.AppendLine(string.Format("{0} : {1}", key, Exception.Data[key]));
        }
      }
      return new Exception(exceptionMessage.ToString(), Exception);
    }

    /// <summary>
    /// Helper method around logging the Exception to the host server.
    /// </summary>
    /// <param name="exception">The Exception your handling</param>
    /// <param name="messageSource">The name of the class logging the exception</param>
    /// <param name="additionalMessage">Additional information you would like logged, optional</param>
    /// <param name="logger">The logger object</param>
    public static void LogExceptionToHostServer(
      Exception exception,
      string messageSource,
      string additionalMessage,
      ref ILogger logger)
    {
      if (string.IsNullOrEmpty(additionalMessage))
      {
        // Formatting the whole exception logs its type, message and stack trace, not just the
        // message.
        logger.LogErrorMessage(messageSource, string.Format("{0}.", exception));
      }
      else
      {
        logger.LogErrorMessage(messageSource, string.Format("{0}. Additional info: {1}.", exception, additionalMessage));
      }
    }

    /// <summary>
    /// Helper method around building error message 
    /// that include the Exception Message and Data Collection of the Exception
    /// </summary>
    /// <param name="exception">Exception</param>
    /// <returns></returns>
    public static string BuildErrorMessageFromExceptionAndDataCollection(Exception exception)
    {
      var errorMessage = new StringBuilder(exception.Message);

      // When a "SkipData" key is present in Data, only the message is returned, with no Data
      // entries.
      if (exception.Data.Contains("SkipData"))
      {
        return errorMessage.ToString();
      }

      foreach (var key in exception.Data.Keys)
      {
        errorMessage.AppendLine(string.Format("{0} : {1}", key, exception.Data[key]));
      }

      return errorMessage.ToString();
    }
  }
}
