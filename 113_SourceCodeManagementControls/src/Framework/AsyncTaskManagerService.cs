using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using SourceCode.Collections.Concurrent;

using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// <para>
    /// This class provides a general interface for other handlers to call in this application in a thread safe,
    /// enqueued, asynchronous manner.
    /// </para>
    /// <para>
    /// Not all calls can be made in this manner, so never expect it to be the only passageway into this
    /// application client.
    /// </para>
    /// <para>
    /// Calls are taken from a priority queue and executed one after another on a single background thread. Errors
    /// raised by a call are shown on the UI, and progress is reported through the <see cref="ProgressChanged"/>
    /// event.
    /// </para>
    /// </summary>
    internal class AsyncTaskManagerService : IAsyncTaskManagerService, IDisposable
    {
        /// <summary>
        /// This event is raised while enqueued calls are processed, and reports back progress until the queue has
        /// been worked off.
        /// </summary>
        public event EventHandler<UIProgressChangedEventArgs> ProgressChanged;
        /// <summary>
        /// One worker thread runs all queued actions one after another. Actions never run in
        /// parallel.
        /// </summary>
        private Thread _worker;
        private AutoResetEvent _queueWait;

        /// <summary>
        /// The flags are longs that are accessed through Interlocked, because the worker thread and
        /// the UI thread both read and write them.
        /// </summary>
        private long _cancelling;
        private long _cancelled;
        private long _isBusy;

        private LimitedPriorityConcurrentQueue<Tuple<string, Action>, QueuePriority> _resolveQueue;

        private Control _parent;
        private IUIFrameworkService _uiService;
        private IServiceProvider _provider;

        private long _isClosing;
        private long _isClosed;

        /// <summary>
        /// Constructor that instantiates the general queue and starts the processing thread.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="parent"></param>
        public AsyncTaskManagerService(IServiceProvider provider, Control parent)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _provider = provider;
            _parent = parent;
            _uiService = provider.GetRequiredService<IUIFrameworkService>();
            _resolveQueue = new LimitedPriorityConcurrentQueue<Tuple<string, Action>, QueuePriority>(
                EnumPriorityConverter<QueuePriority>.Default);
            _queueWait = new AutoResetEvent(false);
            _cancelling = 0;
            _isBusy = 0;
            _worker = new Thread(ProcessAsyncQueue);
            _worker.Name = "AsyncProcessor";
            _worker.IsBackground = true;
            _worker.Start();
        }

        /// <summary>
        /// Called when a call enqueued for execution on the processing thread within this
        /// <see cref="AsyncTaskManagerService"/> component has finished executing.
        /// </summary>
        /// <param name="e">
        /// <para>
        /// The <see cref="RunWorkerCompletedEventArgs"/> objects associated with this call.
        /// </para>
        /// </param>
        private void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null && _uiService != null && _parent != null)
            {
                _uiService.ShowError(e.Error, e.Error.Message, _parent.FindForm());
            }
        }

        /// <summary>
        /// The worker thread method, that keeps executing whatever is in the queue on the currently running thread
        /// for as long as this service is available.
        /// </summary>
        private void ProcessAsyncQueue()
        {
            try
            {
                do
                {
                    // Snapshot of the queue size, used as the progress denominator for this pass.
                    int count = _resolveQueue.Count;

                    try
                    {
                        Interlocked.Increment(ref _isBusy);
                        Tuple<string, Action> item;
                        QueuePriority priority;

                        while (_resolveQueue.TryDequeue(out item, out priority))
                        {
                            // Raises the denominator if items arrive during the pass, so the
                            // percentage is not computed against a smaller total.
                            if (_resolveQueue.Count > count)
                            {
                                count = _resolveQueue.Count;
                            }

                            // While not connected, dequeued items are dropped without running and
                            // without any error being shown.
                            if (_provider.GetService<IHostServerConnectionService>()?.IsConnected != true)
                            {
                                // Can't do anything
                                continue;
                            }

                            // While cancelling, the remaining items are drained and discarded
                            // instead of run.
                            if (Interlocked.Read(ref _cancelling) == 1)
                            {
                                OnRunWorkerCompleted(
                                    new RunWorkerCompletedEventArgs(null, null, Interlocked.Read(ref _cancelling) == 1));
                                continue;
                            }

                            try
                            {
                                if (item.Item1 != null)
                                {
                                    // Reports count-1 of count. For example, with 5 queued items
                                    // this reports 4 of 5, which is 80%.
                                    UpdateProgress(count, Math.Max(count - 1, 0), item.Item1);
                                }
                                item.Item2?.Invoke();
                                OnRunWorkerCompleted(
                                    new RunWorkerCompletedEventArgs(null, null, Interlocked.Read(ref _cancelling) == 1));
                            }
                            catch (Exception ex)
                            {
                                OnRunWorkerCompleted(
                                    new RunWorkerCompletedEventArgs(null, ex, Interlocked.Read(ref _cancelling) == 1));
                                // After a failure the pass stops. Items still queued wait for the
                                // next pass.
                                break;
                            }
                        }

                        if (count > 0)
                        {
                            // Reports 0 of 0, which UpdateProgress turns into 100% with no
                            // description, to close out the pass.
                            UpdateProgress(0, 0, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!_parent.IsDisposed)
                        {
                            _uiService.ShowError(ex, ex.Message, _parent);
                        }
                    }
                    finally
                    {
                        // Paired with the increment above, so IsProcessing is true only while a
                        // pass is running.
                        Interlocked.Decrement(ref _isBusy);

                        if (_provider != null && count > 0)
                        {
                            var dialogHost = _provider.GetService<IDialogHostService>();
                            dialogHost?.RefreshButtonState();
                        }
                    }

                    if (IsAvailable)
                    {
                        // Waits at most 500 ms. The queue is polled again even when no Enqueue
                        // call sets the event.
                        _queueWait?.WaitOne(500);
                        if (_queueWait != null && IsAvailable)
                            _queueWait.Reset();
                    }
                } while (IsAvailable);
            }
            finally
            {
                // Cancel spins until this flag is set. It is set whenever the thread leaves the
                // loop, including by an exception.
                Interlocked.Exchange(ref _cancelled, 1);
                if (Interlocked.Exchange(ref _cancelling, 0) == 1)
                {
                    UpdateProgress(0, 0, null);
                }
            }
        }

        public void UpdateProgress(int totalItems, int itemsProcessed, string description)
        {
            if (ProgressChanged != null)
            {
                // Equal totals mean done. Zero of zero also reports 100%.
                if (IsAvailable && totalItems == itemsProcessed)
                {
                    ProgressChanged(this, new UIProgressChangedEventArgs(100, null, description));
                }
                else if (IsAvailable)
                {
                    int finalNum = Math.Max(totalItems, 1);
                    int percentage = 0;
                    int item = Math.Max(itemsProcessed, 0);

                    finalNum = Math.Max(finalNum, 1);
                    // Clamped to 0–100. For example, 3 of 4 gives 75, and 5 of 3 gives 100.
                    percentage = Math.Max(0, Math.Min(100, (int) Math.Floor((double) ((item*100f)/(finalNum)))));
                    ProgressChanged(this, new UIProgressChangedEventArgs(percentage, null, description));
                }
            }
        }

        public void Cancel()
        {
            // Only the first caller signals and waits. A repeated call returns at once while
            // cancelling is still set.
            if (Interlocked.CompareExchange(ref _cancelling, 1, 0) == 0)
            {
                // Wakes the worker so it leaves the loop without waiting for the 500 ms timeout.
                _queueWait.Set();
                while (Interlocked.Read(ref _cancelled) == 0)
                {
                    // Pumps messages while waiting, so work the worker marshals to the UI thread
                    // can still complete.
                    Application.DoEvents();
                }
            }
        }

        public void Enqueue(QueuePriority priority, Action callback)
        {
            // Once cancelled or closed, new work is silently dropped until Activate is called.
            if (!IsAvailable)
            {
                return;
            }

            Enqueue(priority, null, callback);
        }

        public void Enqueue(QueuePriority priority, string startMessage, Action callback)
        {
            if (!IsAvailable)
            {
                return;
            }

            _resolveQueue.Enqueue(new Tuple<string, Action>(startMessage, callback), priority);
            _queueWait.Set();
        }

        /// <summary>
        /// Forces the <see cref="AsyncTaskManagerService"/> component to abort and close all background event related
        /// tasks and its own thread.
        /// </summary>
        /// <param name="disposing">
        /// <para>
        /// Inquires whether it is disposing<c>true</c>, or finalizing<c>false</c>.
        /// </para>
        /// </param>
        private void Dispose(bool disposing)
        {
            // Runs only once. A second call sees _isClosing already set and returns.
            if (Interlocked.CompareExchange(ref _isClosing, 1, 0) == 1 || Interlocked.Read(ref _isClosed) == 1)
                return;

            if (disposing)
            {
                // Blocks the calling thread until the worker has stopped, before the wait handle
                // is closed.
                Deactivate(); // cancels and sets is available to false
                _queueWait.Set();
                _queueWait.Close();
                Interlocked.CompareExchange(ref _isClosing, 0, 1);
                Interlocked.Exchange(ref _isClosing, 1);
            }

            ProgressChanged = null;
            _worker = null;
            _provider = null;
            _parent = null;
            _uiService = null;
            _queueWait = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsProcessing
        {
            get { return Interlocked.Read(ref _isBusy) == 1; }
        }

        /// <summary>
        /// <para>
        /// Because it is hard to work with the IsBusy flag loose and sitting in this component, this flag can be used
        /// to determine whether it is permissable to talk to its heart. If <c>false</c>, it is basically a dead duck
        /// (disposed or not), and will not permit any calling jobs to ever be picked up.
        /// </para>
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return
                    Interlocked.Read(ref _isClosing) == 0
                    && Interlocked.Read(ref _isClosed) == 0
                    && Interlocked.Read(ref _cancelling) == 0 && Interlocked.Read(ref _cancelled) == 0;
            }
        }

        /// <summary>
        /// This method gets this component ready for action again: its flags are reset and the processing thread is
        /// restarted when it is not running.
        /// </summary>
        public void Activate()
        {
            // A worker that has already left its loop is waited for, so it is not mistaken for a running one.
            var oldWorker = _worker;
            if (oldWorker != null && oldWorker != Thread.CurrentThread && Interlocked.Read(ref _cancelled) == 1)
            {
                oldWorker.Join();
            }

            // The flags are cleared first, so IsAvailable is true for the check below.
            _isClosing = 0;
            _isClosed = 0;
            _cancelling = 0;
            _cancelled = 0;

            if (!IsAvailable)
                return;

            // A new thread is started only when the old one has stopped, which avoids having two
            // workers on the same queue.
            if (_worker == null || !_worker.IsAlive)
            {
                _worker = new Thread(ProcessAsyncQueue);
                _worker.Name = "AsyncProcessor";
                _worker.IsBackground = true;
                _worker.Start();
            }
        }

        /// <summary>
        /// This method turns this component off by cancelling the processing thread and waiting for it to stop. The
        /// <see cref="IsAvailable"/> flag is turned off by this call.
        /// </summary>
        public void Deactivate()
        {
            Cancel();
        }
    }
}
