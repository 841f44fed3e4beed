using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Async
{
    /// <summary>
    /// Runs an asynchronous call to its end on the calling thread.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// On the default scheduler, so the call never waits for the caller's synchronization
        /// context.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        /// <summary>
        /// The result of the call; its exception is thrown as it is, not wrapped.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
