/*
 * Logging sink for info and error messages tagged with a source; the params overloads take a
 * resource string plus format arguments, and instruction errors record the key, name and exception
 * text.
 */
namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IProviderLogger
    {
    void LogInfo(string messageSource, string messageString);

    void LogInfo(string messageSource, string resourceString, params object[] args);

    void LogError(string messageSource, string messageString);

    void LogError(string messageSource, string resourceString, params object[] args);

    void LogInstructionError(string messageSource, SyncKey key, string name, string exception);
    }
  }
