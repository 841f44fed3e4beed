/*
 * Runs the checklists of several components one after another and reports whether they all passed.
 * Add builds an Execution per component, with this object as its view and an unsignalled event in
 * UserData, then loads that execution's tasks asynchronously. EndAdd queues the loaded execution.
 * Completed sets the finished execution's event and starts the next execution in the queue. Task
 * outcomes are gathered in _visited under keys of the form component:identifier, and WaitForResult
 * waits for every event before combining them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Storage;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.Configuration.Checklist.Controller
{
    public class QueuedExecution : ITaskView
    {
        private Queue<Execution> _queue = new Queue<Execution>();
        private object _lock = new object();
        private List<ManualResetEvent> _waiters = new List<ManualResetEvent>();
        /// <summary>
        /// Each key holds one entry per report, and an entry is true only for a success without a
        /// warning.
        /// </summary>
        private Dictionary<string, List<bool>> _visited = new Dictionary<string, List<bool>>();

        public void Add(string component)
        {
            var handle = new ManualResetEvent(false);
            handle.Reset();

            lock (_waiters)
                _waiters.Add(handle);

            var execution = new Execution(this)
            {
                ExecuteAction = (t)=>{t.Validate();},
                UserData = handle
            };

            // The execution is passed both as the load target and as the async state, which EndAdd
            // reads back.
            new TaskLoader {Components = {component}}.BeginLoad(execution, EndAdd, execution);
        }

        private void EndAdd(IAsyncResult result)
        {
            lock (_queue)
            {
                _queue.Enqueue((Execution)result.AsyncState);
                // When this is the only queued execution, Completed(null) dequeues and starts it;
                // the null argument means no event is set.
                if (_queue.Count == 1)
                    ((ITaskView) this).Completed(null);
            }
        }

        void ITaskView.TaskAdded(Task task)
        {
        }

        void ITaskView.TaskDependencyFailed(Task task)
        {
            lock (_visited)
            {
                foreach (var component in task.Components)
                {
                    if (!_visited.ContainsKey(component + ":" + task.Identifier))
                        _visited.Add(component + ":" + task.Identifier, new List<bool>());
                    _visited[component + ":" + task.Identifier].Add(false);
                }
            }
        }

        void ITaskView.TaskStarted(Task task)
        {

        }

        void ITaskView.TaskUpdated(Task task)
        {
            try
            {
                if (task == null)
                    return;

                if (task.Result != null)
                    lock (_visited)
                    {
                        foreach (var component in task.Components)
                        {
                            if (!_visited.ContainsKey(component + ":" + task.Identifier))
                                _visited.Add(component + ":" + task.Identifier, new List<bool>());
                            // Warnings count as false here, the same as failures.
                            _visited[component + ":" + task.Identifier].Add(task.Result.IsSuccess && !task.Result.IsWarning);
                        }
                    }
                else
                 lock (_visited)
                {
                    foreach (var component in task.Components)
                    {
                        if (!_visited.ContainsKey(component + ":" + task.Identifier))
                            _visited.Add(component + ":" + task.Identifier, new List<bool>());
                        // A task reported without any result counts as a failure for each of its
                        // components.
                        _visited[component + ":" + task.Identifier].Add(false);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                //we cannot really do anything about this if the ui has been disposed.
                return;
            }
            catch (Exception ex)
            {
                throw ex;
            }          
        }

        void ITaskView.Completed(Execution execution)
        {
            if (execution != null)
                ((ManualResetEvent)execution.UserData).Set();
            lock (_queue)
                if (_queue.Count > 0)
                    _queue.Dequeue().Execute();
        }

        void ITaskView.SingleCompleted(Execution execution)
        {
            if (execution != null)
                ((ManualResetEvent)execution.UserData).Set();
            lock (_queue)
                if (_queue.Count > 0)
                    _queue.Dequeue().Execute();
        }

        public bool WaitForResult()
        {
            ManualResetEvent[] handles;
            lock (_waiters)
                handles = _waiters.ToArray();

            // With nothing added there is nothing to wait for, so the result is true.
            if (handles.Length == 0)
                return true;
            // Waits at most 30 seconds for every execution, and a timeout gives false.
            // WaitHandle.WaitAll accepts at most 64 handles.
            if (WaitHandle.WaitAll(handles, 30000, false))
            {
                var result = true;
                // A key passes if any of its entries is true, and every key must pass. With A:t1 =
                // [false, true] and A:t2 = [false], the result is false. An empty _visited gives
                // true.
                foreach (var list in _visited.Values)
                {
                    bool intermresult = false;
                    foreach (var componentResult in list)
                    {
                        intermresult |= componentResult;
                    }
                    result &= intermresult;
                }
                return result;
            }
            return false;

        }
    }
}
