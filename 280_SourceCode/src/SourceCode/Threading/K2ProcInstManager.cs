/*
 * Lock manager for process instances keyed by ProcInstLockItemData. It loads instances through
 * K2Sql.LoadProcInstFromDB and creates ProcInstLockItem and ProcInstLockSession objects. The two
 * lookups scan every cached lock item in turn, so their cost grows with the number of cached
 * instances.
 */
namespace SourceCode.Threading
{
  using System.Collections;
  using System.Collections.Generic;
  using System.Runtime.Remoting.Lifetime;

  using SourceCode.Workflow.Runtime;
  using SourceCode.KO;
  using SourceCode.Threading;

  internal class K2ProcInstManager : LockManagerBase<ProcInstLockItemData, ProcessInstance>
  {
    /// <summary>
    /// Instances are loaded from the database when first locked and dropped when the last lock
    /// goes.
    /// </summary>
    public K2ProcInstManager() : base(false, K2Sql.LoadProcInstFromDB)
    {
    }

    /// <summary>
    /// Returns every cached instance whose process has the given id, skipping items with no
    /// instance or no process. The list is empty when nothing matches.
    /// </summary>
    public List<ProcessInstance> GetCachedProcInsts(int procId)
    {
      IEnumerator enm = (IEnumerator)this.GetEnumerator();

      ProcessInstance procInst;
      List<ProcessInstance> procInsts = new List<ProcessInstance>();
      if (enm.MoveNext())
      {
        do
        {
          // The enumerator yields lock items here as in GetCachedProcInst,
          // so both depend on what the base enumerator returns.
          ProcInstLockItem procInstLockItem = (ProcInstLockItem)enm.Current;
          procInst = procInstLockItem != null ? procInstLockItem.Item : null;
          if (procInst != null)
          {
            Process process = procInst.m_Process;
            if (process != null && process.m_ID == procId)
            {
              procInsts.Add(procInst);
            }
          }
        } while (enm.MoveNext());
      }
      return procInsts;
    }
    /// <summary>
    /// Returns the first item whose instance id matches, or null when none does. It searches the
    /// cache only and never loads from the database.
    /// </summary>
    public ProcessInstance GetCachedProcInst(int procInstId)
    {
      IEnumerator enm = (IEnumerator)this.GetEnumerator();

      ProcInstLockItem procInstLockItem;

      if (enm.MoveNext())
      {
        do
        {
          procInstLockItem = (ProcInstLockItem)enm.Current;
          if (procInstLockItem != null && procInstLockItem.Item != null && procInstLockItem.Item.m_ID == procInstId)
            return procInstLockItem.Item;
        } while (enm.MoveNext());
      }
      return null;
    }

    protected override LockSession<ProcInstLockItemData, ProcessInstance> CreateLockSession(LockItem<ProcInstLockItemData, ProcessInstance> lockItem)
    {
      return new ProcInstLockSession(lockItem);
    }
    /// <summary>
    /// The casts to ProcInstLockItem in the scans above rely on lock items being built here.
    /// </summary>
    protected override LockItem<ProcInstLockItemData, ProcessInstance> CreateLockItem(LockManagerBase<ProcInstLockItemData, ProcessInstance> manager, ProcessInstance lockedItem, ProcInstLockItemData id)
    {
      return new ProcInstLockItem(manager, lockedItem, id);
    }
  }

}
