/*
 * Adapts tasks to the Begin/End asynchronous pattern. Each method returns a new task that carries
 * the caller's state object, copies the source task's outcome once that task ends, and then calls
 * the callback with the new task.
 */
using System;
using System.Threading.Tasks;

namespace SourceCode.SocketService
{
  internal static class TaskExtensions
  {
    public static IAsyncResult AsApm<TResult>(this Task<TResult> task, AsyncCallback callback, object state)
    {
      // Passing state makes it the IAsyncResult.AsyncState that the caller gets back.
      var tcs = new TaskCompletionSource<TResult>(state);
      task.ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          // The inner exceptions are passed on unwrapped, so the new task's AggregateException
          // does not nest a second AggregateException.
          tcs.TrySetException(t.Exception.InnerExceptions);
        }
        else if (t.IsCanceled)
        {
          tcs.TrySetCanceled();
        }
        else
        {
          tcs.TrySetResult(t.Result);
        }
        // The callback runs only after the outcome is set, so an End method called from it can
        // read the result without blocking.
        callback?.Invoke(tcs.Task);
      }, TaskScheduler.Default);
      return tcs.Task;
    }

    public static IAsyncResult AsApm(this Task task, AsyncCallback callback, object state)
    {
      // TaskCompletionSource needs a result type, so int with the value 0 is used for a task that
      // has no result.
      var tcs = new TaskCompletionSource<int>(state);
      task.ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          tcs.TrySetException(t.Exception.InnerExceptions);
        }
        else if (t.IsCanceled)
        {
          tcs.TrySetCanceled();
        }
        else
        {
          tcs.TrySetResult(0);
        }
        callback?.Invoke(tcs.Task);
      }, TaskScheduler.Default);
      return tcs.Task;
    }
  }
}
