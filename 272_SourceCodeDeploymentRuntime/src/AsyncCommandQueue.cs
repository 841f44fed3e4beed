/*
 * Runs database commands one at a time, in the order they were queued, on the thread pool, without
 * blocking the caller. QueueCommand adds a command to a shared queue and starts a drain. The
 * QueueIsExecuting flag is read and changed only under _sync, so at most one drain loop runs at a
 * time. TryDequeue clears the flag in the same lock that finds the queue empty, so a command
 * queued at that moment starts a fresh drain.
 */
using SourceCode.Data;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SourceCode.Deployment.Runtime
{
    internal class AsyncCommandQueue
    {
        private Func<ICommand, int> _action;
        Queue<ICommand> _queue = new Queue<ICommand>();
        private readonly object _sync = new object();

        /// <summary>
        /// Builds _action from ExecuteNonQuery and captures the provider, database and logger; only
        /// the logger is checked for null.
        /// </summary>
        internal AsyncCommandQueue(IDataAccessProvider dacProvider, string targetDatabase, ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _action = (command) =>
            {
                return ExecuteNonQuery(dacProvider, targetDatabase, logger, command);
                    
            };
        }

        internal AsyncCommandQueue(Func<ICommand, int> action)
        {

            _action = action;
        }

        public bool QueueIsExecuting { get; private set; }

        /// <summary>
        /// Enqueues, then starts draining unless a drain is already running; the queue and the flag
        /// are guarded by one lock.
        /// </summary>
        public void QueueCommand(ICommand command)
        {
            lock (_sync)
            {
                _queue.Enqueue(command);
            }

            ExecuteQueue();
        }

        private int ExecuteNonQuery(IDataAccessProvider dacProvider, string targetDatabase,ILogger logger, ICommand command)
        {
            try
            {
                // A new Dac is opened for each command and disposed afterwards. Any exception is
                // logged with the command text in the source and becomes -1, so a failed command
                // does not end the drain.
                using (Dac dac = new Dac(dacProvider, targetDatabase))
                {
                    return dac.ExecuteNonQuery(command.CommandType, command.CommandText,
                        command.Parameters);
                }
            }
            catch (Exception ex)
            {
                logger.LogExceptionMsg($"{"AsycDeploymentLogging"}.{command.CommandText}", (long)LogMessages.eDeploymentError, new string[] { ex.Message }, ex);

                return -1;
            }
        }

        private async void ExecuteQueue()
        {
            lock (_sync)
            {
                if (QueueIsExecuting)
                    return;

                QueueIsExecuting = true;
            }

            while (TryDequeue(out var command))
            {
                // Each await finishes before the next dequeue, which keeps the order, and the
                // result is discarded. Because the method is async void, QueueCommand returns once
                // the first command has been handed off.
                await Task.Run(() => _action.Invoke(command));
            }
        }

        private bool TryDequeue(out ICommand command)
        {
            lock (_sync)
            {
                if (_queue.Count > 0)
                {
                    command = _queue.Dequeue(); // Removes item from Queue as well
                    return true;
                }

                command = null;
                QueueIsExecuting = false;
                return false;
            }
        }
    }
}
