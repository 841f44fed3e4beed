using System;
using System.Collections.Concurrent;

namespace SourceCode.Collections.Concurrent
{
  /// <summary>
  /// The LimitedPriorityProducerConsumerCollection is a multi queue aggregation collection, that first sorts values arriving with a priority into sub collections,
  /// then only allows taking of the highest prioritized values first (like a classic priority queue), and finally allows the waiting for a new value becasue all current priority queues are empty.
  /// </summary>
  /// <typeparam name="TPriority">The type of the priority used.</typeparam>
  /// <typeparam name="TValue">The type of the items.</typeparam>
  public sealed partial class LimitedPriorityProducerConsumerCollection<TPriority, TValue> : IProducerConsumerCollection<TValue>
  {
    /// <summary>
    /// Maps priorities to array indices 0..MaximumPriority; index 0 is taken first.
    /// </summary>
    private readonly IPriorityConverter<TPriority> _converter;
    private IProducerConsumerCollection<TValue>[] _queues;
    /// <summary>
    /// Called on every add to pick the sub collection for that item.
    /// </summary>
    private Func<TValue, TPriority> _prioritySelector;
    private int _maxPriority;
    private ConcurrentQueue<Waiter> _waiters = new ConcurrentQueue<Waiter>();

    /// <summary>
    /// Initializes a new instance of the <see cref="LimitedPriorityProducerConsumerCollection{TPriority, TValue}"/> class.
    /// </summary>
    /// <param name="collectionConstructor">The constructor called to create each queue.</param>
    /// <param name="prioritySelector">A function called for each item being added to determine the specific priority to use.</param>
    /// <param name="converter">The converter between the ordinal values used internally and the priority type.</param>
    public LimitedPriorityProducerConsumerCollection(Func<TPriority, IProducerConsumerCollection<TValue>> collectionConstructor, Func<TValue, TPriority> prioritySelector, IPriorityConverter<TPriority> converter)
    {
      if (collectionConstructor == null)
      {
        throw new ArgumentNullException("collectionConstructor");
      }

      if (prioritySelector == null)
      {
        throw new ArgumentNullException("prioritySelector");
      }

      if (converter == null)
      {
        throw new ArgumentNullException("converter");
      }

      if (converter.MaximumPriority < 0)
      {
        throw new ArgumentOutOfRangeException("converter");
      }

      _prioritySelector = prioritySelector;
      _converter = converter;

      // One sub collection per ordinal; MaximumPriority 2 gives three of them.
      _queues = new IProducerConsumerCollection<TValue>[converter.MaximumPriority + 1];
      _maxPriority = converter.MaximumPriority;

      for (int index = 0; index < _queues.Length; index++)
      {
        // Each sub collection is built with the priority it holds, so the factory can tailor it
        // per priority.
        _queues[index] = collectionConstructor(_converter.ConvertToPriority(index));
      }
    }

    /// <summary>
    /// Attempts to add.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><c>true</c> if added, otherwise <c>false</c>.</returns>
    public bool TryAdd(TValue item)
    {
      TPriority priority = _prioritySelector(item);

      // Only the upper bound is checked; the converter must not return a negative index.
      int index = _converter.ConvertFromPriority(priority);

      if (index > _maxPriority)
      {
        throw new ArgumentOutOfRangeException("priority");
      }

      // A full or refusing sub collection makes the add fail and leaves waiters untouched.
      if (_queues[index].TryAdd(item) == true)
      {
        Waiter waiter;

        // One waiter is served per successful add, matching the single item added.
        if (_waiters.TryDequeue(out waiter) == true)
        {
          // The waiter gets the highest priority item present, which may not be the one just
          // added; another taker may also have got there first.
          if (this.TryTake(out item) == true)
          {
            // Hopefully the original good countrymen lives, to fight another day.
            waiter.Complete(item);
          }
          else
          {
            // Someone has either pulsed the queue or something buggered the code in earlier operation
            // let's just re-enqueue the countryman (for another day of glory) so we don't leave him hanging.
            _waiters.Enqueue(waiter);
          }
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Attempts to take.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns><c>true</c> if taked, otherwise <c>false</c>.</returns>
    public bool TryTake(out TValue item)
    {
      // Scans from index 0 upward so lower indices always take precedence.
      for (int index = 0; index <= _maxPriority; index++)
      {
        if (_queues[index].TryTake(out item) == true)
        {
          return true;
        }
      }

      item = default(TValue);

      return false;
    }

    /// <summary>
    /// Begins the take wait.
    /// </summary>
    /// <param name="callback">The callback.</param>
    /// <param name="asyncState">State of the async.</param>
    /// <returns>The <see cref="IAsyncResult"/>.</returns>
    public IAsyncResult BeginTake(AsyncCallback callback, object asyncState)
    {
      TValue value;

      // A ready item completes the result at once and marks it as completed synchronously.
      if (this.TryTake(out value) == true)
      {
        Waiter result = new Waiter(asyncState, callback, true);

        result.Complete(value);

        return result;
      }

      // Otherwise the waiter stays queued until a later TryAdd or Pulse completes it.
      Waiter waiter = new Waiter(asyncState, callback, false);

      _waiters.Enqueue(waiter);

      // An item added before the waiter was queued would otherwise go unnoticed.
      if (this.TryTake(out value) == true)
      {
        Waiter pending;

        if (_waiters.TryDequeue(out pending) == true)
        {
          pending.Complete(value);
        }
        else
        {
          this.TryAdd(value);
        }
      }

      return waiter;
    }

    /// <summary>
    /// Ends the dequeue.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="value">The value.</param>
    /// <returns><c>true</c> if dequeued, otherwise <c>false</c>.</returns>
    public bool EndDequeue(IAsyncResult result, out TValue value)
    {
      // Disposing here releases the wait handle, so a result can be ended only once.
      using (Waiter waiter = result as Waiter)
      {
        // Only results returned by BeginTake on this collection are accepted.
        if (waiter == null)
        {
          throw new ArgumentOutOfRangeException("result");
        }

        if (waiter.IsCompleted == false && waiter.CompletedSynchronously == false)
        {
          waiter.AsyncWaitHandle.WaitOne();
        }

        // A waiter released by Pulse is cancelled and returns no item.
        if (waiter.IsCancelled == true)
        {
          value = default(TValue);
          return false;
        }

        value = waiter.Value;
        return true;
      }
    }

    /// <summary>
    /// Pulse all waiters, causing them to exit the wait and return False.
    /// </summary>
    public void Pulse()
    {
      Waiter waiter;

      // Drains the waiters present now; later waiters are not signalled.
      while (_waiters.TryDequeue(out waiter) == true)
      {
        waiter.Complete();
      }
    }

    /// <summary>
    /// Result object for one asynchronous take, acting as both the returned handle and the
    /// completion record.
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

      public bool IsCancelled { get; private set; }

      public Waiter(object asyncState, AsyncCallback callback, bool sync)
      {
        _mre = new System.Threading.ManualResetEvent(false);
        this.AsyncState = asyncState;
        _callback = callback;
        this.CompletedSynchronously = sync;
      }

      public void Complete()
      {
        // Both flags are set before the event so a woken caller sees the cancellation.
        this.IsCancelled = true;
        this.IsCompleted = true;

        _mre.Set();

        // don't pass the item back, because it wasn't signaled, we want the
        // caller to call again if it wants to try again.

        if (_callback != null)
        {
          // The callback is run on a pool thread so Complete does not block on user code.
          _callback.BeginInvoke(this, iar =>
          {
            _callback.EndInvoke(iar);
          }, null);
        }
      }

      public void Complete(TValue value)
      {
        // The value is stored before signalling so EndDequeue sees it once woken.
        this.Value = value;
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
        // The exchange makes disposal run once even when called from several threads.
        System.Threading.ManualResetEvent mre = System.Threading.Interlocked.Exchange(ref _mre, null);

        if (mre != null)
        {
          mre.Set();
        }
      }
    }
  }
}
