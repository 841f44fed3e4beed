/*
 * Scoped lock over K2LockCollection's DQLock table: the constructor that takes an id locks at
 * once, and Dispose or Unlock releases the lock.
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
using System.Reflection.Emit;
using System.Runtime.Remoting.Lifetime;

internal class K2DQLock : IDisposable
{
  int m_ID = 0;
  int m_Type = (int)K2LockCollection.LockType.DQLock;

  public K2DQLock(int id)
  {
    Lock(id);
  }
  public K2DQLock()
  {

  }
  private void ReleaseLock()
  {
    Unlock();
  }

  public int Lock(int id)
  {
    m_ID = id;
    return K2LockCollection.LockInstance(m_Type, id);
  }

  public int Unlock()
  {
    int rc = 0;
    int id = m_ID;
    // m_ID is zeroed after the release, so a second Unlock or Dispose does nothing and returns 0.
    if (id != 0)
    {
      rc = K2LockCollection.UnlockInstance(m_Type, id);
      m_ID = 0;
    }
    return rc;
  }

  public int LockCount()
  {
    // After Unlock, m_ID is 0, which LockCount treats as no lock and answers 0.
    return K2LockCollection.LockCount(m_Type, m_ID);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
      Unlock();
  }
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

}
