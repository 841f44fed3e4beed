/*
 * Keeps one lazily created shared instance that records tasks with a method label and hands out a
 * single cancellation token. Callers register work with AddTask, may signal cancellation through
 * CancelTasks, then block in WaitForTasksToComplete and reset with ClearTasks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.MigrationTool.Helpers
{
    
    /// Task Manager to handle Task Cancellation
    
    public class TaskManager
    {
        /// <summary>
        /// Parallel to _methods: index i in both lists is the same registration, kept in step by
        /// AddTask and ClearTasks.
        /// </summary>
        private readonly List<Task> _tasks;
        private readonly List<string> _methods;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private static readonly Lazy<TaskManager> _instance = new Lazy<TaskManager>(() => new TaskManager());

        public static TaskManager Instance => _instance.Value;

        private TaskManager()
        {
            _tasks = new List<Task>();
            _methods = new List<string>();
            // Created once and never replaced, so after CancelTasks every later Token is already
            // cancelled.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationToken Token => _cancellationTokenSource.Token;

        public void AddTask(Task task, string method)
        {
            _tasks.Add(task);
            _methods.Add(method);
        }

        public void ClearTasks()
        {
            _tasks.Clear();
            _methods.Clear();
        }

        public int TaskCount()
        {
            return _tasks.Count;
        }

        public void CancelTasks()
        {
            _cancellationTokenSource.Cancel();
        }

        public void WaitForTasksToComplete()
        {
            try
            {
                if (_tasks.Count != 0)
                {
                    try
                    {
                        // Any exception from a faulted or cancelled task is caught and discarded,
                        // so callers get no failure signal.
                        Task.WaitAll(_tasks.ToArray());
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }
            catch (AggregateException)
            {
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy.
        /// </summary>
        public List<Task> GetTasks()
        {
            return _tasks;
        }

        public List<string> GetMethods()
        {
            return _methods;
        }
    }
}
