/*
 * Forwards messages to an optional static logger under a fixed source name; with no logger set,
 * writing does nothing.
 */
using SourceCode.Logging;

namespace SourceCode.SmartObjects.Services.K2Management.Services
{
  internal static class Log
  {
    private const string _messageSource = "SourceCode.SmartObjects.Services.K2Management";

    internal static ILogger SourceCodeLogger { get; set; }

    internal static void WriteEntry(string message, LogLevel loggingMessageCode)
    {
      if (SourceCodeLogger == null)
      {
        return;
      }

      // Logger failures are swallowed so logging cannot break the caller.
      try
      {
        SourceCodeLogger.LogMessage(_messageSource, (long)loggingMessageCode, new string[] { message });
      }
      catch
      {
      }
    }
  }
}
