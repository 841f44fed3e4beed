using SourceCode.Forms.Utilities;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Forms.AppFramework.IO
{
    /// <summary>
    /// This wil execute the <see cref="IFileWatcherStrategy{T}.ProcessChanges(IEnumerable{FileSystemEventArgs})"/>
    /// which is registered in the Rebuild method inside the <see cref="WatcherService"/>
    /// Anywhere else that uses an instance of <see cref="IFileWatcherStrategy{T}"/> should use this class to execute <see cref="IFileWatcherStrategy{T}.ProcessChanges(IEnumerable{FileSystemEventArgs})"/>
    /// </summary>
    /// <typeparam name="T">This will always be the result of <see cref="IFileWatcherStrategy{T}.ProcessChanges(IEnumerable{FileSystemEventArgs})"/></typeparam>
    internal static class MutexFileWatcherStrategyExecutor<T>
    {
        /// <summary>
        /// Logging the execution type and then execution type
        /// Using MutexExecutor handling of defaultand custom locations
        /// </summary>
        /// <param name="strategy">The file watcher that extends <see cref="IFileWatcherStrategy{T}"/></param>
        /// <param name="items">The items that have changed - only available during <see cref="WatcherService"/> registered runs</param>
        /// <returns>The result of processing the changes</returns>
        internal static IEnumerable<T> Execute(IFileWatcherStrategy<T> strategy, IEnumerable<FileSystemEventArgs> items)
        {
            // The strategy runs inside a MutexExecutor, so the mutex that type manages serializes
            // runs. The executor is disposed after the result is returned.
            using (var executor = new MutexExecutor<IEnumerable<T>>())
            {
                return executor.Execute(delegate ()
                {
                    Logging.Instance.LogMessage("Executing FileWatcher Strategy {0}", strategy.GetType().Name);
                    // The sequence comes back as ProcessChanges returns it. If that sequence is
                    // lazy, enumeration happens after the mutex scope has ended.
                    return strategy.ProcessChanges(items);
                });
            }
        }
    }

}
