/*
 * Reacts to a batch of file-system changes. When any change passes WillProcessChange, it resets
 * BundlingUtility and yields a single true; otherwise it yields a single false.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Forms.AppFramework.IO
{
  public class BundlingStrategy : FileWatcherStrategyBase<bool>
  {
    public override IEnumerable<bool> ProcessChanges(IEnumerable<FileSystemEventArgs> changes)
    {
      if(!changes.Any(change => WillProcessChange(change)))
      {
        return Enumerable.Repeat(false, 1);
      }
      
      BundlingUtility.Reset();
      return Enumerable.Repeat(true, 1);
    }
  }
}
