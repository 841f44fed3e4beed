/*
 * Keeps per-type tables that map an integer id to a lock object holding an optional cached item, a
 * reference count and a one-slot semaphore. Lookups take a reader lock and upgrade to a writer
 * lock only to create or remove an entry, checking again after the upgrade. Locking callers add a
 * reference while the table lock is held, then wait on the semaphore after releasing it.
 * UnlockInstance drops the reference, removes the entry once the count reaches zero, and releases
 * the semaphore.
 */
using K2 = SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Runtime;
using Microsoft.VisualBasic;
using Microsoft.CSharp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System.Security.Policy;
using System.Security;
using SourceCode.Logging;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.Remoting.Lifetime;

//--------------------------------------------------------
// Locking
//--------------------------------------------------------
internal partial class K2LockObj : IDisposable
{
  internal object m_Cache = null;
  /// <summary>
  /// Counts holders and waiters. It is changed only through Interlocked, so it can move safely
  /// while only a shared reader lock is held.
  /// </summary>
  int m_Ref;
  Semaphore m_SemLockObj;

  public K2LockObj(object cache)
  {
    m_Cache = cache;
    m_Ref = 0;
    // An initial and maximum count of 1 makes the semaphore a mutex that, unlike Monitor, can be
    // released by a thread other than the one that took it.
    m_SemLockObj = new Semaphore(1, 1);
  }
  private void ReleaseResources()
  {
    if (m_SemLockObj != null)
    {
      m_SemLockObj.Close();
      {
        IDisposable semaphore = (IDisposable)m_SemLockObj;
        if (semaphore != null)
          semaphore.Dispose();
      }
      m_SemLockObj = null;
    }
    if (m_Cache != null)
    {
      {
        IDisposable cache = m_Cache as IDisposable;
        if (cache != null)
          cache.Dispose();
      }
    }
  }

  public int AddRef()
  {
    return Interlocked.Increment(ref m_Ref);
  }
  public int Release()
  {
    return Interlocked.Decrement(ref m_Ref);
  }
  public int RefCount()
  {
    return Volatile.Read(ref m_Ref);
  }
  public void Lock()
  {
    m_SemLockObj.WaitOne();
  }

  public void Unlock()
  {
    m_SemLockObj.Release();
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
      ReleaseResources();
  }
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}

// K2LockCollection
//--------------------------------------------------------
// 
// KO Process and process instances lock collection
// 
//--------------------------------------------------------
internal class K2LockCollection
{
  internal enum LockType
  {
    PILock,
    DQLock,
    ProcLock,
    AppDomainLock
  }

  public delegate void LoadCacheItem(int id, ref object cacheItem);

  /// <summary>
  /// There is one table and one reader-writer lock per LockType value, four in all, indexed by the
  /// int type argument.
  /// </summary>
  public static Dictionary<int,K2LockObj>[] m_Locks = new Dictionary<int, K2LockObj>[(int)LockType.AppDomainLock + 1];
  public static ReaderWriterLock[] m_rwLocks = new ReaderWriterLock[(int)LockType.AppDomainLock + 1];

  static K2LockCollection()
  {
    for (int i = 0; i < (int)LockType.AppDomainLock + 1; i++)
    {
      m_Locks[i] = new Dictionary<int, K2LockObj>();
      m_rwLocks[i] = new ReaderWriterLock();
    }
  }

  public static int LockCount(int type, int id)
  {
    int rc = 0;
    K2LockObj lockObj = null;

    // Ids of zero or below are never stored. They answer 0 here and skip the table in the other
    // methods.
    if (id > 0)
    {
      m_rwLocks[type].AcquireReaderLock(-1);
      try
      {
        lockObj = null;
        if (m_Locks[type].TryGetValue(id, out lockObj))
          rc = lockObj.RefCount();
      }
      finally
      {
        m_rwLocks[type].ReleaseReaderLock();
      }

    }
    return rc;
  }
  public static void SetCacheInstance(int type, int id, ref object item, bool @lock)
  {
    if (id > 0)
    {
      K2LockObj lockObj = null;

       m_rwLocks[type].AcquireReaderLock(-1);
      try
      {
        if (!m_Locks[type].TryGetValue(id, out lockObj))
        {
          LockCookie lQ = m_rwLocks[type].UpgradeToWriterLock(-1);
          try
          {
            // UpgradeToWriterLock can let another writer in first, so the lookup is repeated
            // before an entry is added.
            if (!m_Locks[type].TryGetValue(id, out lockObj))
            {
              lockObj = new K2LockObj(item);
              m_Locks[type].Add(id, lockObj);
            }
            else
              lockObj.m_Cache = item;
          }
          finally
          {
            m_rwLocks[type].DowngradeFromWriterLock(ref lQ);
          }
        }
        else
          lockObj.m_Cache = item;
        // The reference is counted whether the entry is created here or already present.
        if (@lock)
        {
          //PI Ref
          lockObj.AddRef();
        }
      }
      finally
      {
        m_rwLocks[type].ReleaseReaderLock();
      }
      // Only a locking call waits here. The reference taken above keeps the entry in the table
      // until the matching UnlockInstance.
      if (@lock)
        lockObj.Lock();
    }
  }

  public static bool GetCacheInstance(int type, int id, ref object item, LoadCacheItem loader)
  {
    if (id > 0)
    {
      K2LockObj lockObj = null;

      m_rwLocks[type].AcquireReaderLock(-1);
      try
      {
        if (!m_Locks[type].TryGetValue(id, out lockObj))
        {
          LockCookie lQ = m_rwLocks[type].UpgradeToWriterLock(-1);
          try
          {
            if (!m_Locks[type].TryGetValue(id, out lockObj))
            {
              // The loader runs inside the writer lock, and only when this call creates the entry
              // and no item was passed in. An existing entry keeps its cached item.
              if (loader != null && item == null)
                loader(id, ref item);
              lockObj = new K2LockObj(item);
              m_Locks[type].Add(id, lockObj);
            }
          }
          finally
          {
            m_rwLocks[type].DowngradeFromWriterLock(ref lQ);
          }
        }
        //PI Ref
        lockObj.AddRef();
      }
      finally
      {
        m_rwLocks[type].ReleaseReaderLock();
      }
      // Waiting outside the table lock means a blocked caller stalls only other callers on the
      // same id.
      lockObj.Lock();
      // The caller receives the cached item, not the one it passed in, and the result is whether
      // that item is non-null.
      item = lockObj.m_Cache;
    }
    return item != null;
  }

  public static int LockInstance(int type, int id)
  {
    K2LockObj lockObj;
    int rc = 0;

    if (id > 0)
    {
      lockObj = null;

      m_rwLocks[type].AcquireReaderLock(-1);
      try
      {
        if (!m_Locks[type].TryGetValue(id, out lockObj))
        {
          LockCookie lQ = m_rwLocks[type].UpgradeToWriterLock(-1);
          try
          {
            if (!m_Locks[type].TryGetValue(id, out lockObj))
            {
              lockObj = new K2LockObj(null);
              m_Locks[type].Add(id, lockObj);
            }
          }
          finally
          {
            m_rwLocks[type].DowngradeFromWriterLock(ref lQ);
          }
        }
        //PI Ref
        rc = lockObj.AddRef();
      }
      finally
      {
        m_rwLocks[type].ReleaseReaderLock();
      }
      lockObj.Lock();

      return rc;
    }
    return 0;
  }
  public static int UnlockInstance(int type, int id)
  {
    int rc = 0;
    K2LockObj lockObj = null;

    if (id > 0)
    {
      m_rwLocks[type].AcquireReaderLock(-1);
      try
      {
        lockObj = null;
        if (m_Locks[type].TryGetValue(id, out lockObj))
        {
          //PI Ref
          rc = lockObj.Release();

          // A count of zero starts removal. Another thread may add a reference during the upgrade,
          // so the count is read again and the entry is removed only if it is still zero.
          if (rc == 0)
          {
            LockCookie lQ = m_rwLocks[type].UpgradeToWriterLock(-1);
            try
            {
              if (m_Locks[type].TryGetValue(id, out lockObj))
              {
                rc = lockObj.RefCount();
                if (rc == 0)
                  m_Locks[type].Remove(id);
              }
            }
            finally
            {
              m_rwLocks[type].DowngradeFromWriterLock(ref lQ);
            }
          }
          // The semaphore is released whether or not the entry was removed, which wakes one
          // waiter.
          lockObj.Unlock();
        }
      }
      finally
      {
        m_rwLocks[type].ReleaseReaderLock();
      }
    }
    return rc;
  }
}
