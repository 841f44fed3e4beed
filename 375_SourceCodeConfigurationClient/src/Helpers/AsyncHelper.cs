/*
 * Blocks until an asynchronous delegate finishes: each call starts it through one shared factory,
 * unwraps the returned inner task and waits on it, rethrowing its exception unwrapped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Configuration.Client.Helpers
{
    /// <summary>
    /// Helper class to run async methods synchronously.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// The default scheduler starts each delegate on the thread pool.
        /// </summary>
        private static readonly TaskFactory _synchronousTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static T RunAsSync<T>(Func<Task<T>> func) => _synchronousTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        
        public static void RunAsSync(Func<Task> func) => _synchronousTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    }
}
