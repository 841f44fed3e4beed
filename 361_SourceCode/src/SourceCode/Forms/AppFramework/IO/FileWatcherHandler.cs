/*
 * Gathers the file system changes that the strategy accepts and hands them over in batches. Every
 * accepted change restarts a one-shot timer, so a batch runs only after the accumulation delay
 * passes with no new change. The pending list and the timer are shared between the watcher's event
 * threads and the timer callback, and one lock guards both. No change is collected until
 * StartListening has subscribed to the watcher.
 */
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SourceCode.Forms.AppFramework.IO
{
    /// <summary>
    /// Listens to a <see cref="FileSystemWatcher"/> and hands the changes to a strategy in batches: changes are
    /// gathered until none has arrived for the accumulation delay, then the batch runs through
    /// <see cref="MutexFileWatcherStrategyExecutor{T}"/>.
    /// </summary>
    internal class FileWatcherHandler<T>
    {
        private readonly FileSystemWatcher _watcher;
        private readonly IFileWatcherStrategy<T> _strategy;
        private readonly int _accumulationDelay;
        private readonly List<FileSystemEventArgs> _pending = new List<FileSystemEventArgs>();
        private readonly object _sync = new object();
        private readonly Timer _timer;

        internal FileWatcherHandler(FileSystemWatcher watcher, IFileWatcherStrategy<T> strategy, int accumulationDelay)
        {
            _watcher = watcher;
            _strategy = strategy;
            _accumulationDelay = accumulationDelay;
            // The timer is created disarmed (infinite due time, no period), so nothing fires until
            // the first accepted change. The callback discards what ProcessPending returns.
            _timer = new Timer(state => ProcessPending(), null, Timeout.Infinite, Timeout.Infinite);
        }

        internal void StartListening()
        {
            _watcher.Changed += OnChange;
            _watcher.Created += OnChange;
            _watcher.Deleted += OnChange;
            _watcher.Renamed += OnChange;
        }

        private void OnChange(object sender, FileSystemEventArgs e)
        {
            // Rejected changes are dropped before the lock, so they neither join a batch nor
            // restart the timer.
            if (!_strategy.WillProcessChange(e))
            {
                return;
            }

            lock (_sync)
            {
                _pending.Add(e);
                // Rescheduling on each change pushes the batch back: with a delay of 500, changes
                // at 0, 300 and 700 ms run as one batch near 1200 ms.
                _timer.Change(_accumulationDelay, Timeout.Infinite);
            }
        }

        internal IEnumerable<T> ProcessPending()
        {
            List<FileSystemEventArgs> batch;
            lock (_sync)
            {
                // Copying and clearing under the lock sends any change that arrives while this
                // batch runs into the next batch.
                batch = _pending.ToList();
                _pending.Clear();
            }

            // A direct call that already took the batch leaves the timer to fire on an empty list,
            // which ends here.
            if (batch.Count == 0)
            {
                return Enumerable.Empty<T>();
            }

            try
            {
                // ToList enumerates the strategy's results inside the try, so a fault during lazy
                // enumeration is also logged. A failure returns null rather than an empty
                // sequence.
                return MutexFileWatcherStrategyExecutor<T>.Execute(_strategy, batch)?.ToList();
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(ex);
                return null;
            }
        }
    }
}
