/*
 * Log message codes count up from 63000, so Starting is 63001.
 */
namespace SourceCode.Server.Extensibility
{
  enum LogMessage
  {
    Root = 63000,
    Starting,
    Started,
    StartFailed,
    CompositionFailed
  }
}
