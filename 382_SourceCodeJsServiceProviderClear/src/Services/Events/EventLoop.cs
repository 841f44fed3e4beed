/*
 * Runs script callbacks one at a time from a queue, using a SemaphoreSlim as a wake-up signal.
 * Work arrives through QueueCallback or, for awaited operations, through EnlistAwaiter, whose
 * PendingTask queues a follow-up when the awaiter completes. The loop ends once it is signaled or
 * cancelled with no awaiters pending and nothing queued. A 100 ms timer interrupts the engine when
 * one callback outlasts the stack timeout, and the token or Dispose cancel the loop.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace SourceCode.JsServiceProvider.Clearscript.Services.Events;

/// <summary>
/// Handles a series of callbacks that are invoked in an event loop.
/// </summary>
public sealed class EventLoop : IDisposable
{
    private readonly IJavascriptEngineInternal _engine;
    internal readonly ConcurrentQueue<PendingCallback> _callbacks;
    private readonly TimeSpan _scriptStackTimeout;
    private readonly TimingCallMonitor _currentScriptExecutionTime;
    private readonly Timer _timeoutTimer;
    /// <summary>
    /// Counts awaiters enlisted but not yet run. It is incremented in EnlistAwaiter and decremented
    /// when the matching PendingTask executes; the loop can't finish while it is above zero.
    /// </summary>
    internal volatile int _pending;
    private volatile bool _isCancelled;
    private IDisposable? _cancellationTokenRegistration;
    private SemaphoreSlim? _lock;

    internal EventLoop(IJavascriptEngineInternal engine,TimeSpan scriptStackTimeout, CancellationToken cancellationToken)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        _callbacks = new ConcurrentQueue<PendingCallback>();
        _scriptStackTimeout = scriptStackTimeout;
        _cancellationTokenRegistration = cancellationToken.Register(Cancel);
        _currentScriptExecutionTime = new TimingCallMonitor();
        _timeoutTimer = new Timer(CheckForScriptCancellation, null, 100, 100);
    }

    /// <summary>
    /// Releases resources used by the event loop.
    /// </summary>
    public void Dispose()
    {
        Cancel();
        _cancellationTokenRegistration?.Dispose();
        _timeoutTimer?.Dispose();
    }

    /// <summary>
    /// Queues a callback in the event loop.
    /// </summary>
    public void QueueCallback(Action action)
    {
        if (IsCancelled)
        {
            throw new ScriptCancelledException();
        }

        // Queued callbacks are cancellable: once the loop is cancelled they are dequeued but not
        // run.
        var pendingCallback = new PendingCallback(action, true);
        _callbacks.Enqueue(pendingCallback);
        ReleaseOne(false);
    }

    /// <summary>
    /// Enlists an awaiter in the event loop.
    /// </summary>
    public void EnlistAwaiter<TAwaiter>(TAwaiter awaiter, Action<EventLoop, TAwaiter> action) where TAwaiter : INotifyCompletion
    {
        if (awaiter == null)
        {
            throw new ArgumentNullException(nameof(awaiter));
        }

        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (IsCancelled)
        {
            throw new ScriptCancelledException();
        }

        // The count is raised before OnCompleted so the loop can't see zero pending work and exit
        // between enlisting and completion.
        _ = Interlocked.Increment(ref _pending);
        awaiter.OnCompleted(new PendingTask<TAwaiter>(this, awaiter, action).Complete);
    }

    /// <summary>
    /// Signals the event loop and optionally cancels its execution.
    /// </summary>
    internal void ReleaseOne(bool cancelExecution)
    {
        // When cancelling, the timeout timer is stopped and the flag set before the semaphore is
        // released to wake the loop; once cancelled, no further releases happen. An
        // ObjectDisposedException from a semaphore already disposed by ExecuteAsync is swallowed.
        try
        {
            if (!IsCancelled)
            {
                if (cancelExecution)
                {
                    _timeoutTimer.Change(-1, -1);
                    IsCancelled = true;
                }

                _lock?.Release();
            }
        }
        catch (ObjectDisposedException)
        {
        }
        finally
        {
            if (cancelExecution)
            {
                IsCancelled = true;
            }
        }
    }

    /// <summary>
    /// Starts executing the event loop.
    /// </summary>
    public async ValueTask ExecuteAsync()
    {
        var newLock = new SemaphoreSlim(1);

        try
        {
            // Only the first call installs its semaphore; a later call disposes its own and
            // throws, so a loop runs at most once.
            if (Interlocked.CompareExchange(ref _lock, newLock, null) != null)
            {
                newLock.Dispose();
                throw new InvalidOperationException("This event loop has already been used.");
            }

            while (true)
            {
                // Waits at most 1 ms, so the queue is drained about every millisecond even without
                // a signal. hasMoreWork is true only when signaled or cancelled, which gates the
                // exit check below.
                var hasMoreWork = await _lock!.WaitAsync(1).ConfigureAwait(false) || IsCancelled;

                try
                {
                    while (_callbacks.TryDequeue(out var callback))
                    {
                        lock (_currentScriptExecutionTime)
                        {
                            _currentScriptExecutionTime.Reset();
                            _currentScriptExecutionTime.Start();
                        }
                        try
                        {
                            callback.Invoke(IsCancelled);
                        }
                        catch (Microsoft.ClearScript.ScriptInterruptedException)
                        {
                            // An engine interrupt raised by the timeout check surfaces here and is
                            // reported as a ScriptTimeoutException carrying the timeout in
                            // milliseconds.
                            throw new ScriptTimeoutException((int)_scriptStackTimeout.TotalMilliseconds);
                        }
                        lock (_currentScriptExecutionTime)
                        {
                            _currentScriptExecutionTime.Stop();
                        }
                    }

                    // Example: with one awaiter enlisted, _pending is 1 and the loop keeps
                    // waiting. When the awaiter completes, its follow-up is queued and the
                    // semaphore released; this pass runs it, drops _pending to 0 and ends here. A
                    // cancelled loop throws instead of returning.
                    if (hasMoreWork && _pending == 0 && _callbacks.Count == 0)
                    {
                        if (IsCancelled)
                        {
                            throw new TaskCanceledException();
                        }

                        break;
                    }
                }
                catch when (SetCancelled())
                {
                    throw;
                }
                finally
                {
                    // Resetting after each pass leaves the stopwatch at zero while idle, so
                    // waiting time never counts toward the timeout.
                    lock (_currentScriptExecutionTime)
                    {
                        _currentScriptExecutionTime.Reset();
                    }
                }
            }

            // After a normal finish the loop counts as cancelled, so later QueueCallback or
            // EnlistAwaiter calls throw ScriptCancelledException.
            IsCancelled = true;
        }
        finally
        {
            newLock?.Dispose();
        }
    }

    public bool IsCancelled
    {
        get { Thread.MemoryBarrier(); return _isCancelled; }
        set { Thread.MemoryBarrier(); _isCancelled = value; Thread.MemoryBarrier(); }
    }

    private void CheckForScriptCancellation(object? state)
    {
        lock (_currentScriptExecutionTime)
        {
            // A timeout of zero or less turns the check off. With a 5 s timeout, a callback still
            // running after 5 s is interrupted on the next tick, within about 100 ms.
            if (_currentScriptExecutionTime.Elapsed > _scriptStackTimeout && _scriptStackTimeout.TotalMilliseconds > 0)
            {
                _engine.Interrupt();
                ReleaseOne(false);
            }
        }
    }

    private void Cancel()
    {
        ReleaseOne(true);
    }

    private bool SetCancelled()
    {
        IsCancelled = true;
        return false;
    }
}

internal readonly struct PendingCallback
{
    private readonly Action? _action;
    private readonly bool _canCancel;

    public PendingCallback(Action? action, bool canCancel = true)
    {
        _action = action;
        _canCancel = canCancel;
    }

    public void Invoke(bool isCancelled)
    {
        if (isCancelled && _canCancel)
        {
            return;
        }

        _action?.Invoke();
    }
}

internal readonly struct PendingTask<TAwaiter> where TAwaiter : INotifyCompletion
{
    private readonly EventLoop _eventLoop;
    private readonly TAwaiter _awaiter;
    private readonly Action<EventLoop, TAwaiter> _action;

    public PendingTask(EventLoop eventLoop, TAwaiter awaiter, Action<EventLoop, TAwaiter> action)
    {
        _eventLoop = eventLoop;
        _awaiter = awaiter;
        _action = action;
    }

    public void Complete()
    {
        // Runs on whichever thread completes the awaiter: it queues a non-cancellable Execute and
        // wakes the loop.
        _eventLoop._callbacks.Enqueue(new PendingCallback(Execute, false));
        _eventLoop.ReleaseOne(false);
    }

    private void Execute()
    {
        try
        {
            // When cancelled, the action is skipped, but the finally still decrements _pending so
            // the loop can finish.
            if (!_eventLoop.IsCancelled)
            {
                _action(_eventLoop, _awaiter);
            }
        }
        catch (ScriptCancelledException)
        {
            // ignore (internal and expected)
        }
        finally
        {
            _ = Interlocked.Decrement(ref _eventLoop._pending);
        }
    }
}

/// <summary>
/// A Stopwatch that keeps track of how long the script has been executing.
/// </summary>
public class TimingCallMonitor : System.Diagnostics.Stopwatch
{
}
