/*
 * Runs a set of checklist tasks level by level on a separate foreground thread and reports
 * progress to an ITaskView. Each added task goes both to the view and to a DependencyTree. Execute
 * resolves the tree on the calling thread, so a CircularDependencyException surfaces there before
 * any thread starts; MainWorker then starts each task's action through a delegate BeginInvoke.
 * ChildWorkerFinished stores each result in _runningTasks under a lock and signals the task's
 * event. The worker waits on those events, and later tasks read the stored results to see whether
 * their dependencies succeeded. ExecuteSingle runs only SelectedTask, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using System.Runtime.CompilerServices;

namespace SourceCode.Configuration.Checklist.Controller
{
    public class Execution
    {
        private object _userdata;
        private ITaskView _view;
        private Action<Task> _executeAction;
        private DependencyTree _tree = new DependencyTree();
        /// <summary>
        /// Maps identifiers to the results of tasks finished in the current run. It is written from
        /// callback threads and read by the worker, so every access takes a lock on it.
        /// </summary>
        private Dictionary<string, Result> _runningTasks = new Dictionary<string, Result>();

        public object UserData
        {
            get { return _userdata; }
            set { _userdata = value; }
        }
        public Action<Task> ExecuteAction
        {
            get { return _executeAction; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _executeAction = value;
            }
        }
        public Execution(ITaskView view)
        {
            if (view == null)
                throw new ArgumentNullException("view");
            _view = view;
            // The default action is Validate; assigning ExecuteAction replaces it with anything
            // else, such as a repair.
            _executeAction = (t) => t.Validate();
        }
        public Execution Add(IEnumerable<Task> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException("tasks");
            foreach (var task in tasks)
                Add(task);
            return this;
        }

               public Execution Skip(IEnumerable<Task> tasks)
        {
            if (tasks == null)
                throw new ArgumentNullException("tasks");
            foreach (var task in tasks)
                Skip(task);
            return this;
        }
        public Task Add(Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            _view.TaskAdded(task);
            _tree.Add(task);
            return task;
        }
        public Task Skip(Task task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            // Only the identifier is recorded, as a dependency that may be skipped; the task
            // itself is not added and does not run.
            _tree.SkipDependancy(task.Identifier);
            return task;
        }
        public void Execute()
        {
            // Results of a previous run are discarded, so dependency checks see only this run.
            _runningTasks.Clear();
            _tree.Resolve();
            
            var t = new Thread(MainWorker);
            // A foreground thread keeps the process alive until the worker finishes.
            t.IsBackground = false;
            t.Name = "Tasks Worker";
            t.Start();
        }
                
        public void ExecuteSingle()
        {
            _runningTasks.Clear();
            _tree.Resolve();
            var t = new Thread(SingleWorker);
            t.IsBackground = false;
            t.Name = "Single Task Worker";
            t.Start();
        }
        private void SingleWorker()
        {
            try
            {
                    var waitHandles = new List<WaitHandle>();
                    bool failed = false;
                    foreach (var dependancy in _selectedTask.Dependencies)
                    {
                        lock (_runningTasks)
                            failed |= !(_runningTasks.TryGetValue(dependancy, out var result) && result.IsSuccess);
                    }
                    if (failed)
                    {
                        var r = new NoResultResult(_selectedTask, true);
                        _view.TaskDependencyFailed(_selectedTask);
                    }
                    


                    var info = new ExecutionInfo(SelectedTask, _executeAction);
                    _selectedTask.TaskView = _view;
                    _view.TaskStarted(SelectedTask);
                    info.ExecuteAction.BeginInvoke(SelectedTask, ChildWorkerFinished, info);
                    waitHandles.Add(info.Handle);


                    if (waitHandles.Count != 0)
                        WaitHandle.WaitAll(waitHandles.ToArray());
                    // SingleCompleted rather than Completed tells the view that only the selected
                    // task ran.
                    _view.SingleCompleted(this);
                   
            }
            catch (ObjectDisposedException)
            {

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void MainWorker()
        {
            try
            {
                foreach (var level in _tree)
                {
                    var waitHandles = new List<WaitHandle>();
                    foreach (var task in level)
                    {
                        bool failed = false;
                        // A dependency counts as failed unless it has a recorded result with
                        // IsSuccess. One that never ran in this run, such as a skipped task, has
                        // no entry and so fails the check.
                        foreach (var dependancy in task.Dependencies)
                        {
                            lock (_runningTasks)
                                failed |= !(_runningTasks.TryGetValue(dependancy, out var result) && result.IsSuccess);
                        }
                        // IisFeature and WindowsFeatureTask tasks still run when a dependency
                        // failed. Other tasks are reported through TaskDependencyFailed and are
                        // not started.
                        if (failed && !(task is Tasks.IisFeature || task is Tasks.WindowsFeatureTask))
                        {
                            var r = new NoResultResult(task, true);
                            _view.TaskDependencyFailed(task);
                            continue;
                        }


                        var info = new ExecutionInfo(task, _executeAction);
                        // The view is attached before starting, so the task's Result setter can
                        // report updates to it.
                        task.TaskView = _view;
                        _view.TaskStarted(task);
                        // BeginInvoke on the delegate runs the action on a thread-pool thread.
                        // When the action ends, it calls ChildWorkerFinished with info as the
                        // state.
                        info.ExecuteAction.BeginInvoke(task, ChildWorkerFinished, info);                        
                        waitHandles.Add(info.Handle);
                        // Waiting right after each start means the tasks of one level run one at a
                        // time, so the wait at the end of the level returns at once.
                        WaitAll(waitHandles);
                    }
                    WaitAll(waitHandles);
                }
                _view.Completed(this);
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
        /// <summary>
        /// Waits on each handle in turn, so unlike WaitHandle.WaitAll there is no limit on the
        /// number of handles.
        /// </summary>
        public void WaitAll(List<WaitHandle> handles)
        {
            foreach (var handle in handles)
                handle.WaitOne();
        }

        #region WaitHandling
        /// <summary>
        /// The state passed through BeginInvoke: the action to end, the task whose result is
        /// recorded, and an unsignalled event that ChildWorkerFinished sets.
        /// </summary>
        class ExecutionInfo
        {
            public Action<Task> ExecuteAction;
            public Task Task;
            public WaitHandle Handle;
            public ExecutionInfo(Task task, Action<Task> executeAction)
            {
                ExecuteAction = executeAction;
                Task = task;
                Handle = new ManualResetEvent(false);
                ((ManualResetEvent)Handle).Reset();
            }
        }
        
        public Task SelectedTask
        {
            get { return _selectedTask; }
            set { _selectedTask = value; }
        }

        #endregion

        /// <summary>
        /// Records the result before signalling, so waiters in later levels see it. An exception
        /// from the action, rethrown by EndInvoke, becomes the task's ExceptionResult on this callback.
        /// </summary>
        private void ChildWorkerFinished(IAsyncResult result)
        {
            var state = (ExecutionInfo)result.AsyncState;
            try
            {
                state.ExecuteAction.EndInvoke(result);
            }
            catch (Exception ex)
            {
                new ExceptionResult(state.Task, ex);
            }
            lock (_runningTasks)
            {
                // The indexer replaces an entry left by an earlier run of the same identifier,
                // where Add would throw.
                if (_runningTasks.ContainsKey(state.Task.Identifier))
                    _runningTasks[state.Task.Identifier] = state.Task.Result;
                else
                    _runningTasks.Add(state.Task.Identifier, state.Task.Result);
            }
            ((ManualResetEvent)state.Handle).Set();
        }
        Task _selectedTask;
    }
}
