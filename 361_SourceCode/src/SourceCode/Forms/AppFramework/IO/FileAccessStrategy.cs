/*
 * Logs every change in a batch as a warning with its change type and full path, then returns an
 * empty sequence, so callers get no per-change result.
 */
using SourceCode.Forms.Utilities;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Forms.AppFramework.IO
{
  public class FileAccessStrategy : FileWatcherStrategyBase<bool>
  {
    public override IEnumerable<bool> ProcessChanges(IEnumerable<FileSystemEventArgs> changes)
    {
      foreach (var change in changes)
      {
        Logging.Instance.WriteToLog(LogType.Warning, LoggingCategoryType.Forms, "FileAccessStrategy", "ProcessChanges", "File Access: {0} {1}", new object[] { change.ChangeType, change.FullPath });
      }
      return new bool[] { };
    }
  }
}
