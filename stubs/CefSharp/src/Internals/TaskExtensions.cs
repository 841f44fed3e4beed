// Stand-in for CefSharp's task helpers.
namespace CefSharp.Internals
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Cancels the task of the source once the timeout passes, unless it has completed by then.
        /// </summary>
        public static TaskCompletionSource<TResult> WithTimeout<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, TimeSpan timeout)
        {
            var cancellationTokenSource = new CancellationTokenSource(timeout);
            var registration = cancellationTokenSource.Token.Register(() => taskCompletionSource.TrySetCanceled(), false);
            taskCompletionSource.Task.ContinueWith(_ =>
            {
                registration.Dispose();
                cancellationTokenSource.Dispose();
            }, TaskScheduler.Default);
            return taskCompletionSource;
        }

        /// <summary>
        /// Sets the result on a pool thread, so the awaiting code does not run on the caller's.
        /// </summary>
        public static void TrySetResultAsync<TResult>(this TaskCompletionSource<TResult> taskCompletionSource, TResult result)
        {
            Task.Factory.StartNew(() => taskCompletionSource.TrySetResult(result), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
