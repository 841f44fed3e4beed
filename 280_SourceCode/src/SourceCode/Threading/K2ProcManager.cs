/*
 * Lock manager for processes keyed by process id. It loads processes through
 * K2Sql.LoadProcessFromDB and hands out ProcessLockSession objects. The two lookups walk the
 * cached lock items and collect either every process or only those in one set.
 */
namespace SourceCode.Threading
{
  using System.Collections;
  using System.Collections.Generic;
  using System.Runtime.Remoting.Lifetime;

  using SourceCode.Workflow.Runtime;
  using SourceCode.KO;
  using SourceCode.Threading;

  internal class K2ProcManager : LockManagerBase<int, Process>
  {
    /// <summary>
    /// Processes are loaded from the database when first locked and stay cached.
    /// </summary>
    public K2ProcManager() : base(true, K2Sql.LoadProcessFromDB)
    {
    }

    /// <summary>
    /// Entries whose Item is null are left out, so the list holds only loaded processes.
    /// </summary>
    internal List<Process> GetCachedProcesses()
    {
      IEnumerator enm = (IEnumerator)this.GetEnumerator();

      LockItem<int, Process> lockItem;

      List<Process> processes = new List<Process>();
      if (enm.MoveNext())
      {
        do
        {
          lockItem = (LockItem<int, Process>)enm.Current;
          if (lockItem != null && lockItem.Item != null)
          {
            processes.Add(lockItem.Item);
          }
        } while (enm.MoveNext());
      }
      return processes;
    }
    internal List<Process> GetCachedProcesses(int procSetID)
    {
      IEnumerator enm = (IEnumerator)this.GetEnumerator();

      LockItem<int, Process> lockItem;

      List<Process> processes = new List<Process>();
      if (enm.MoveNext())
      {
        do
        {
          lockItem = (LockItem<int, Process>)enm.Current;

          // Processes are matched on SetID. The result is an empty list, never null, when nothing
          // matches.
          if (lockItem != null && lockItem.Item != null && lockItem.Item.SetID == procSetID)
            processes.Add(lockItem.Item);
        } while (enm.MoveNext());
      }
      return processes;
    }
    /// <summary>
    /// ProcessLockSession adds UnloadItem to the base session.
    /// </summary>
    protected override LockSession<int, Process> CreateLockSession(LockItem<int, Process> lockItem)
    {
      return new ProcessLockSession(lockItem);
    }
  }
}
