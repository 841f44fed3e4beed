using System;
using System.Collections.Concurrent;

namespace SourceCode.Collections.Concurrent
{
  /// <summary>
  /// Represents a limited range thread-safe priority queue.
  /// </summary>
  /// <typeparam name="TValue">The value type.</typeparam>
  /// <typeparam name="TPriority">The priority type.</typeparam>
  public class LimitedPriorityConcurrentQueue<TValue, TPriority>
  {
    /// <summary>
    /// Priorities map to array indices 0..MaximumPriority through this converter; index 0 is
    /// dequeued first.
    /// </summary>
    private readonly IPriorityConverter<TPriority> _converter;
    private ConcurrentQueue<TValue>[] _queues;
    private int _maxPriority;
    private ConcurrentQueue<Waiter> _waiters = new ConcurrentQueue<Waiter>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LimitedPriorityConcurrentQueue{TValue, TPriority}"/> class.
    /// </summary>
    /// <param name="converter">The converter used to convert priorities to ordinal positions used internally and vice versa.</param>
    public LimitedPriorityConcurrentQueue(IPriorityConverter<TPriority> converter)
    {
      if (converter == null)
      {
        throw new ArgumentNullException("converter");
      }

      if (converter.MaximumPriority < 0)
      {
        throw new ArgumentOutOfRangeException("converter");
      }

      _converter = converter;

      // One queue per ordinal, so MaximumPriority 3 gives four queues at indices 0 to 3.
      _queues = new ConcurrentQueue<TValue>[converter.MaximumPriority + 1];
      _maxPriority = converter.MaximumPriority;

      for (int index = 0; index < _queues.Length; index++)
      {
        _queues[index] = new ConcurrentQueue<TValue>();
      }
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>The count.</value>
    public int Count
    {
      // Sums each queue in turn without a lock, so under concurrent use the total is only a
      // snapshot.
      get
      {
        int count = 0;

        for (int index = 0; index < _queues.Length; index++)
        {
          count += _queues[index].Count;
        }

        return count;
      }
    }

    /// <summary>
    /// Tries the dequeue.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="priority">The priority.</param>
    /// <returns><c>true</c> if dequeued, otherwise <c>false</c>.</returns>
    public bool TryDequeue(out TValue value, out TPriority priority)
    {
      // Scans from index 0 upward, so a value at a lower index always wins over any value at a
      // higher one.
      for (int index = 0; index <= _maxPriority; index++)
      {
        if (_queues[index].TryDequeue(out value) == true)
        {
          priority = _converter.ConvertToPriority(index);

          return true;
        }
      }

      value = default(TValue);
      priority = default(TPriority);

      return false;
    }

    /// <summary>
    /// Enqueues the specified value.
    /// </summary>
    /// <param name="value">The value to enqueue.</param>
    /// <param name="priority">The priority for the value.</param>
    public void Enqueue(TValue value, TPriority priority)
    {
      int index = _converter.ConvertFromPriority(priority);

      // Only the upper bound is checked here; the converter must not return a negative index.
      if (index > _maxPriority)
      {
        throw new ArgumentOutOfRangeException("priority");
      }

      // The value is queued before any waiter is served, so the waiter takes the highest priority
      // item available, not necessarily this one.
      _queues[index].Enqueue(value);

      Waiter waiter;

      // At most one waiter is served per enqueue, matching the single item added.
      if (_waiters.TryDequeue(out waiter) == true)
      {
        // Another consumer may have taken the item between the enqueue and this dequeue.
        if (this.TryDequeue(out value, out priority) == true)
        {
          // Hopefully the original good countrymen lives, to fight another day.
          waiter.Complete(value, priority);
        }
        else
        {
          // Someone has either pulsed the queue or something buggered the code in earlier operation
          // let's just re-enqueue the countryman (for another day of glory) so we don't leave him hanging.
          _waiters.Enqueue(waiter);
        }
      }
    }

    /// <summary>
    /// Begins the dequeue.
    /// </summary>
    /// <param name="callback">The callback.</param>
    /// <param name="asyncState">State of the async.</param>
    /// <returns>The <see cref="IAsyncResult"/>.</returns>
    public IAsyncResult BeginDequeue(AsyncCallback callback, object asyncState)
    {
      TValue value;
      TPriority priority;

      // If an item is ready, the result completes at once and is marked as completed
      // synchronously.
      if (this.TryDequeue(out value, out priority) == true)
      {
        Waiter result = new Waiter(asyncState, callback, true);

        result.Complete(value, priority);

        return result;
      }

      // Otherwise the caller waits until a later Enqueue or Pulse completes this waiter.
      Waiter waiter = new Waiter(asyncState, callback, false);

      _waiters.Enqueue(waiter);

      // An item may have been queued after the check above but before this waiter was visible.
      if (this.Count > 0)
      {
        Waiter pending;

        if (_waiters.TryDequeue(out pending) == true)
        {
          if (this.TryDequeue(out value, out priority) == true)
          {
            pending.Complete(value, priority);
          }
          else
          {
            _waiters.Enqueue(pending);
          }
        }
      }

      return waiter;
    }

    /// <summary>
    /// Ends the dequeue.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <returns><c>true</c> if dequeued, otherwise <c>false</c>.</returns>
    public bool EndDequeue(IAsyncResult result)
    {
      TValue value;
      TPriority priority;
      return this.EndDequeue(result, out value, out priority);
    }

    /// <summary>
    /// Ends the dequeue.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="value">The value.</param>
    /// <param name="priority">The priority.</param>
    /// <returns><c>true</c> if dequeued, otherwise <c>false</c>.</returns>
    public bool EndDequeue(IAsyncResult result, out TValue value, out TPriority priority)
    {
      // Disposing the waiter here releases its wait handle, so each result can be ended only once.
      using (Waiter waiter = result as Waiter)
      {
        // Only results returned by BeginDequeue on this queue are accepted.
        if (waiter == null)
        {
          throw new ArgumentOutOfRangeException("result");
        }

        if (waiter.IsCompleted == false && waiter.CompletedSynchronously == false)
        {
          waiter.AsyncWaitHandle.WaitOne();
        }

        // A cancelled waiter was released by Pulse and carries no value.
        if (waiter.IsCancelled == true)
        {
          value = default(TValue);
          priority = default(TPriority);
          return false;
        }

        value = waiter.Value;
        priority = waiter.Priority;
        return true;
      }
    }

    /// <summary>
    /// Signals all the waiters to complete immediately and return <c>false</c>.
    /// </summary>
    public void Pulse()
    {
      // Drains every queued waiter; waiters added after the drain are not signalled.
      Waiter waiter;

      while (_waiters.TryDequeue(out waiter) == true)
      {
        waiter.Complete();
      }
    }

    /// <summary>
    /// Result object for one asynchronous dequeue; it is both the handle returned to the caller and
    /// the completion record.
    /// </summary>
    private class Waiter : IAsyncResult, IDisposable
    {
      private AsyncCallback _callback;
      private System.Threading.ManualResetEvent _mre;

      public System.Threading.WaitHandle AsyncWaitHandle
      {
        get { return _mre; }
      }

      public object AsyncState { get; private set; }

      public bool CompletedSynchronously { get; private set; }

      public bool IsCompleted { get; private set; }

      public TValue Value { get; private set; }

      public TPriority Priority { get; private set; }

      public bool IsCancelled { get; private set; }

      public Waiter(object asyncState, AsyncCallback callback, bool sync)
      {
        _mre = new System.Threading.ManualResetEvent(false);
        this.AsyncState = asyncState;
        _callback = callback;
        // The sync flag stays false for waiters that were queued, even if completion happens soon
        // after.
        this.CompletedSynchronously = sync;
      }

      public void Complete()
      {
        // Cancelled and completed are both set before the event is signalled so a woken caller
        // sees both.
        this.IsCancelled = true;
        this.IsCompleted = true;

        _mre.Set();

        // don't pass the item back, because it wasn't signaled, we want the
        // caller to call again if it wants to try again.

        if (_callback != null)
        {
          // The callback runs on a pool thread through BeginInvoke, so Complete does not block on
          // user code.
          _callback.BeginInvoke(this, iar =>
          {
            _callback.EndInvoke(iar);
          }, null);
        }
      }

      public void Complete(TValue value, TPriority priority)
      {
        // Value and priority are stored before the event is set so EndDequeue reads them once
        // woken.
        this.Value = value;
        this.Priority = priority;
        this.IsCompleted = true;

        _mre.Set();

        if (_callback != null)
        {
          _callback.BeginInvoke(this, iar =>
          {
            _callback.EndInvoke(iar);
          }, null);
        }
      }

      public void Dispose()
      {
        // The exchange makes disposal happen only once even if called from several threads.
        System.Threading.ManualResetEvent mre = System.Threading.Interlocked.Exchange(ref _mre, null);

        if (mre != null)
        {
          // Setting the event before dropping it releases anyone still blocked on it.
          mre.Set();
        }
      }
    }
  }
}
