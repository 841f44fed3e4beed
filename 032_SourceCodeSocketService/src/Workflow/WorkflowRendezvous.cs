/*
 * Shares one WorkflowRendezvous across the process, so connections accepted on socket threads can
 * find the WorkflowCommunication that the workflow runtime registered.
 */
using System;

namespace SourceCode.SocketService.Workflow
{
  internal class WorkflowRendezvous
  {
    private static object _createLock = new object();

    /// <summary>
    /// Each thread caches the singleton reference after its first lookup, so later reads on that
    /// thread skip the lock.
    /// </summary>
    [ThreadStatic]
    private static WorkflowRendezvous _threadInstance;
    private static WorkflowRendezvous _singletonInstance;

    /// <summary>
    /// Volatile, so a communication registered through Provide on one thread is seen by Connect on
    /// other threads.
    /// </summary>
    private volatile WorkflowCommunication _workflowCommunication;

    public static WorkflowRendezvous Instance
    {
      get
      {
        if (_threadInstance == null)
        {
          // The lock ensures that only one instance is created when threads race on their first
          // access.
          lock (_createLock)
          {
            if (_singletonInstance == null)
              _singletonInstance = new WorkflowRendezvous();
          }
          _threadInstance = _singletonInstance;
        }
        return _threadInstance;
      }
    }

    public WorkflowCommunication WorkflowCommunication
    {
      get { return _workflowCommunication; }
    }

    public void Provide(WorkflowCommunication communication)
    {
      _workflowCommunication = communication;
    }

    public void Connect(WorkflowConnection connection)
    {
      if (_workflowCommunication != null)
      {
        // Receive is async void, so Connect returns as soon as the first read awaits.
        connection.Receive(_workflowCommunication);
        return;
      }
      // When no communication has been registered yet, the connection is closed and dropped.
      connection.Close();
    }
  }
}
