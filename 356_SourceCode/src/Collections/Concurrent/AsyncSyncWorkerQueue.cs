using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Threading;

namespace SourceCode.Collections.Concurrent
{
  /// <summary>
  /// <![CDATA[
  /// A thread-safe queue that executes a limited number of items concurrently.
  /// It enables calling threads to wait for a specific work item to be completed.
  /// 
  /// This queue makes sure that only a single execution instance of a <see cref="AsyncWorkItem"/> is allowed in the queue at any given time.
  /// ]]>
  /// </summary>
  public abstract class AsyncSyncWorkerQueue<TWork> : Disposable where TWork : AsyncWorkItem
  {
    /// <summary>
    /// Maps each pending or running item to itself, so an equal request can be swapped for the
    /// stored instance. Relies on the item's Equals and GetHashCode.
    /// </summary>
    private Dictionary<TWork,TWork> _workers = new Dictionary<TWork,TWork>();
    private ReaderWriterLockSlim _rwl = new ReaderWriterLockSlim();
    protected bool _isRunning;

    /// <summary>
    /// The sync option is the priority, ranked by OperationSyncOptionComparer.
    /// </summary>
    private LimitedPriorityConcurrentQueue<TWork, OperationSyncOption> _queue = new LimitedPriorityConcurrentQueue<TWork, OperationSyncOption>(OperationSyncOptionComparer.Default);
    public int WorkerQueueCount { get { return _queue.Count; } }

    public AsyncSyncWorkerQueue(int workerThreadCount)
    {
      _isRunning = true;

      // Each call starts one asynchronous dequeue chain, which acts as one worker. With a count of
      // zero nothing is ever executed.
      for (int i = 0; i < workerThreadCount; i++)
      {
        DequeueAsyncLoop(null);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Cleared first so that dequeue chains that finish afterwards do not start another wait.
        _isRunning = false;

        //dispose any pending items
        _rwl.EnterReadLock();
        try
        {
          // Pending items are marked completed, which releases callers blocked on their handles
          // before those handles are closed.
          foreach (TWork item in _workers.Keys)
          {
            item.ChangeState(item._state, AsyncWorkItem.State_Completed);
            item.Dispose();
          }
        }
        finally
        {
          _rwl.ExitReadLock();
        }

        //pulse so that the threads wake up and exit main loop
        _queue.Pulse();
      }
      
      base.Dispose(disposing);
    }

    /// <summary>
    /// Queues an item for execution. If an equal item is already in the queue, that instance is used instead.
    /// With a synchronous option the call blocks until the item has completed.
    /// </summary>
    /// <param name="workItem">The item to execute.</param>
    /// <param name="syncOption">Whether the caller waits for completion.</param>
    /// <returns>True if a new instance was queued.</returns>
    public bool Execute(TWork workItem, OperationSyncOption syncOption)
    {
      bool isQueued = false;
      if (!_isRunning)
        return isQueued;

      // Only items still in the queued state are accepted. An instance that already ran or is
      // running returns false.
      if (workItem._state != AsyncWorkItem.State_Queued)
        return isQueued;

      // workItem may be replaced here by the stored equal instance, so every later step acts on
      // the shared one.
      var isNewInstance = GetOrAdd(ref workItem);

      if (isNewInstance)
      {
        workItem.Initialize(syncOption);
        _queue.Enqueue(workItem, syncOption);
        isQueued = true;
      }
      else if (syncOption == OperationSyncOption.Sync && workItem.ChangeAsync(OperationSyncOption.Async, OperationSyncOption.Sync))
      {
        // Re-enqueued at sync priority. ChangeAsync succeeds only once per item, and the
        // Queued-to-Busy exchange in DequeueAsyncLoop lets only one of the copies run.
        _queue.Enqueue(workItem, syncOption);
      }
      if (syncOption == OperationSyncOption.Sync)
      {
        while (workItem.AsyncWaitHandle == null && workItem._state != AsyncWorkItem.State_Completed)
        {
          Thread.Sleep(0);//relinquish thread and give it back
        }
        // A completion that lands between the check and the wait is still seen, because a
        // manual-reset event stays signalled.
        if (workItem._state != AsyncWorkItem.State_Completed)
          workItem.AsyncWaitHandle.WaitOne();
      }

      // Returns false when an existing instance was joined, even after waiting for it.
      return isQueued;
    }

    protected abstract void OnExecuteItem(TWork workItem);

    /// <summary>
    /// BeginDequeue callback. Each invocation handles at most one item and then starts the next
    /// dequeue; a null result only starts the first wait.
    /// </summary>
    private void DequeueAsyncLoop(IAsyncResult result)
    {
      try
      {
        TWork workItem;
        OperationSyncOption syncOption;
        if (result != null && _queue.EndDequeue(result, out workItem, out syncOption))
        {
          // The exchange makes the item run once even if it was enqueued twice. A duplicate entry
          // finds it busy or completed and is skipped.
          if (workItem.ChangeState(AsyncWorkItem.State_Queued, AsyncWorkItem.State_Busy) == AsyncWorkItem.State_Queued)
          {
            try
            {
              this.OnExecuteItem(workItem);
            }
            finally
            {
              // Runs even when OnExecuteItem throws, so waiters are released and an equal item can
              // be queued again. Completing before removal means a caller that joins in between
              // does not block.
              workItem.ChangeState(AsyncWorkItem.State_Busy, AsyncWorkItem.State_Completed);
              Remove(workItem);
            }
          }
        }
      }
      finally
      {
        // Re-armed even after a failure, which keeps the number of workers stable while the queue
        // is running.
        if (_isRunning)
          _queue.BeginDequeue(this.DequeueAsyncLoop, null);
      }
    }
    
    private bool Remove(TWork item)
    {
      _rwl.EnterWriteLock();
      try
      {
        return _workers.Remove(item);
      }
      finally
      {
        _rwl.ExitWriteLock();
      }
    }
    /// <summary>
    /// Adds the item unless an equal item is already present; in that case the existing
    /// instance is returned through <paramref name="item"/>.
    /// </summary>
    /// <param name="item"></param>
    /// <returns>True if a new instance was added.</returns>
    private bool GetOrAdd(ref TWork item)
    {
      // Double-checked: a read-locked lookup serves the common hit. The lookup is repeated under
      // the write lock because another thread may add the item between the two locks.
      _rwl.EnterReadLock();
      TWork existingItem;
      try
      {
        if (_workers.TryGetValue(item, out existingItem))
        {
          //return the original value with the original ID to be used by the requester
          item = existingItem;
          return false;
        }
      }
      finally
      {
        _rwl.ExitReadLock();
      }

      _rwl.EnterWriteLock();
      try
      {
        if (_workers.TryGetValue(item, out existingItem))
        {
          //return the original value with the original ID to be used by the requester
          item = existingItem;
          return false;
        }
        _workers.Add(item, item);
        return true;
      }
      finally
      {
        _rwl.ExitWriteLock();
      }
    }
  }

  public abstract class AsyncWorkItem : IDisposable
  {
    internal const int State_Queued = 0;
    internal const int State_Busy = 1;
    internal const int State_Completed = 2;

    /// <summary>
    /// Changed only by compare-exchange in ChangeState: Queued to Busy to Completed, or straight to
    /// Completed on dispose.
    /// </summary>
    internal volatile int _state = State_Queued;
    ManualResetEvent _mre;
    int _syncOption = (int)OperationSyncOption.Async;

    public AsyncWorkItem()
    {
      _mre = new ManualResetEvent(false);
    }

    public abstract override bool Equals(object obj);
    public abstract override int GetHashCode();
    public WaitHandle AsyncWaitHandle { get { return _mre; } }
    public OperationSyncOption CurrentSyncOption
    {
      get { return (OperationSyncOption)_syncOption; }
      set { _syncOption = (int)value; }
    }

    internal void Initialize(OperationSyncOption option)
    {
      if (option == OperationSyncOption.Sync)
      {
        this.ChangeAsync(OperationSyncOption.Async, OperationSyncOption.Sync);
      }
    }
    
    /// <summary>
    /// Returns the state seen before the exchange; the caller won only if it equals previousState.
    /// OnCompleted and the signal run only for the exchange that wins the move into Completed.
    /// </summary>
    internal int ChangeState(int previousState, int newState)
    {
      var startState = Interlocked.CompareExchange(ref _state, newState, previousState);
      if (startState == previousState && newState == State_Completed)
      {
        var isNullSignal = _mre == null;

        if (isNullSignal == false)
        {
          //invoke this before signalling so that completion is handled before waiting callers are released
          this.OnCompleted();

          _mre.Set();
        }
        else
        {
          this.OnCompleted();
        }
      }
      return startState;
    }
    /// <summary>
    /// Called before unblocking any calling threads with synchronous execution options.
    /// </summary>
    protected virtual void OnCompleted() { }
    /// <summary>
    /// Changes the async option only if the old option matches the current option.
    /// This is a one-time operation.
    /// </summary>
    /// <param name="oldOption"></param>
    /// <param name="newOption"></param>
    internal bool ChangeAsync(OperationSyncOption oldOption, OperationSyncOption newOption)
    {
      int prevOption = (int)oldOption;
      int setOption = (int)newOption;
      var retValue = Interlocked.CompareExchange(ref _syncOption, setOption, prevOption);
      bool isSuccess = retValue == prevOption;
      if (isSuccess && newOption == OperationSyncOption.Sync)
      {
        Thread.Sleep(0); //give thread back to get AsyncWaitHandle setup to avoid NULL ex
        if (this._state == State_Completed)  //unblock current processes if the item has already changed to the completed state.
          _mre.Set();
      }
      // False once the item has completed, so Execute does not re-enqueue it.
      return (isSuccess && this._state != State_Completed);
    }

    #region IDisposable Members
    public void Dispose()
    {
      if (_mre != null)
        _mre.Close();
    }
    #endregion
  }
}
