/*
 * Key, lock item and session types for process-instance locks. The key compares by instance id
 * alone. The item holds a server id and clears a database lock when disposed, and the session
 * disposes itself on unlock.
 */
namespace SourceCode.Threading
{
  using System;
  using System.Collections.Generic;

  using SourceCode.KO;

  internal class ProcInstLockItemData
  {
    private int m_ProcInstID;
    public int ProcInstID
    {
      get { return this.m_ProcInstID; }
      set { this.m_ProcInstID = value; }
    }

    private int m_ProcID;
    public int ProcID
    {
      get { return this.m_ProcID; }
      set { this.m_ProcID = value; }
    }

    private Dictionary<int, int> m_LIMMap;
    public Dictionary<int, int> LIMMap
    {
      get { return m_LIMMap; }
    }

    public ProcInstLockItemData(int procInstId, int procId, Dictionary<int,int> limMap)
    {
      this.m_ProcInstID = procInstId;
      this.m_ProcID = procId;
      this.m_LIMMap = limMap;
    }

    public ProcInstLockItemData(int procInstId, int procId)
    {
      this.m_ProcInstID = procInstId;
      this.m_ProcID = procId;
      this.m_LIMMap = null;
    }

    public ProcInstLockItemData(int procInstId)
    {
      this.m_ProcInstID = procInstId;
      this.m_ProcID = 0;
      this.m_LIMMap = null;
    }
    
    /// <summary>
    /// Equality and hashing use ProcInstID only. For example, keys (7, 3) and (7, 0) are equal, so
    /// the process id and LIMMap play no part in lookups.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      return this.m_ProcInstID == ((ProcInstLockItemData)obj).m_ProcInstID;
    }
    public override int GetHashCode()
    {
      int v = this.m_ProcInstID;
      return v.GetHashCode();
    }
  }
  internal class ProcInstLockItem : LockItem<ProcInstLockItemData, ProcessInstance>
  {
    private int m_ServerId;
    internal ProcInstLockItem(LockManagerBase<ProcInstLockItemData, ProcessInstance> manager, ProcessInstance lockItem, ProcInstLockItemData id)
      : base(manager, lockItem, id)
    {
      // If anything in this block throws, bDispose is still false, and the base is disposed before
      // the exception leaves the constructor.
      bool bDispose = false;
      try
      {
        this.m_ServerId = -1;
        bDispose = true;
      }
      finally
      {
        if (!bDispose)
          base.Dispose(true);
      }
    }
    public int ServerId
    {
      get { return this.m_ServerId; }
    }

    private void ReleaseServerLock()
    {
      try
      {
        // The database unlock runs only when ServerId is 0. The finally resets it to -1, so a
        // repeated call does not unlock again.
        if (m_ServerId == 0)
          global::K2Sql.UnlockProcInst(Id.ProcInstID);
      }
      finally
      {
        m_ServerId = -1;
      }
    }
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          // The server lock is released before the base disposes, and the finally still runs the
          // base dispose if the release throws.
          ReleaseServerLock();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
        base.Dispose(false);
    }
  }

  internal class ProcInstLockSession : LockSession<ProcInstLockItemData, ProcessInstance>
  {
    public ProcInstLockSession(LockItem<ProcInstLockItemData, ProcessInstance> lockItem)
      : base(lockItem)
    { }
    public int ServerId
    {
      get
      {
        ProcInstLockItem procInstLockItem = (ProcInstLockItem)base.Item;
        return procInstLockItem.ServerId;
      }
    }

    public override int Unlock(bool recreateItem)
    {
      int lockCount = base.Unlock(recreateItem);

      // The session is disposed right after the base unlock, so each session covers one lock and
      // one unlock.
      if (this != null)
        ((IDisposable)this).Dispose();

      return lockCount;
    }
  }
}
