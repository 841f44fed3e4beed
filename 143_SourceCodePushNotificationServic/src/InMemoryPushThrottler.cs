/*
 * Spaces actions out at a fixed rate using an in-memory queue. OnEventReceived enqueues each
 * action under a lock and starts a timer. Each timer tick dequeues one action, stops the timer
 * once the queue is empty, and runs the action outside the lock. When the queue has stayed past
 * its item limit long enough, new actions are dropped and the drop is logged once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using SourceCode.Logging;

namespace SourceCode.PushNotification.Service 
{
    public interface IActionThrottler
    {
        void OnEventReceived(Action action);
    }

    public interface IGeneralServerSettings
    {
        int GetMaxRequestPerSecond { get; }

        int GetThrottleItemLimit { get; }

        int GetMillisecondsBeforeThrottling { get; }
    }

    public class InMemoryPushThrottler : IActionThrottler
    {
        private ILogger _logger;
        private IGeneralServerSettings _generalServerSettings;
        private static Timer _timer;
        private bool _hasLoggedFullQueue;
        private const string FULL_QUEUE_ERRORMESSAGE = "Notification Queue Is Full";
        private volatile Queue<Action> _throttlingQueue = new Queue<Action>();
        private readonly object _queueLock = new object();
        private Stopwatch _stopwatch = new Stopwatch();
        private const int PUSH_SEND_ERROR = 31006;

        public InMemoryPushThrottler(IGeneralServerSettings generalServerSettings, ILogger logger)
        {
            if (generalServerSettings == null) throw new ArgumentNullException("generalServerSettings");
            if (logger == null) throw new ArgumentNullException("logger");
            _generalServerSettings = generalServerSettings;
            _logger = logger;
            SetupEventQueueingTimer(_generalServerSettings.GetMaxRequestPerSecond);
        }

        private void SetupEventQueueingTimer(double maxRequestsPerSecond)
        {
            // The interval is 1000 divided by the rate, so the default of 100 per second gives one
            // action every 10 ms.
            _timer = new Timer(1000.0/maxRequestsPerSecond);
            _timer.Elapsed += QueueingTimerTick;
        }

        private void QueueingTimerTick(object sender, ElapsedEventArgs e)
        {
            Action next = null;
            lock (_queueLock)
            {
                if (_throttlingQueue.Count > 0)
                {
                    next = _throttlingQueue.Dequeue();
                }

                if (_throttlingQueue.Count == 0)
                {
                    _timer.Stop();
                }
            }
            // Running the action outside the lock keeps a slow action from blocking callers that
            // are enqueuing.
            next?.Invoke();
        }

        public void OnEventReceived(Action action)
        {
            lock (_queueLock)
            {
                if (ShouldQueue())
                {
                    // Clearing the flag after an accepted item lets the next full-queue stretch be
                    // logged again.
                    _hasLoggedFullQueue = false;
                    _throttlingQueue.Enqueue(action);
                }else if (!_hasLoggedFullQueue)
                {
                    _hasLoggedFullQueue = true;
                    _logger?.LogMessage(typeof(InMemoryPushThrottler).FullName, PUSH_SEND_ERROR, new string[] {FULL_QUEUE_ERRORMESSAGE});
                }

                // This runs even when the action was dropped, so items already queued keep
                // draining.
                if(!_timer.Enabled) _timer.Start();
            }
        }

        private bool ShouldQueue()
        {
            // Items are still accepted past the limit until the stopwatch reaches the configured
            // time. With 15000 and 30000, the 15001st item starts the stopwatch, and items are
            // refused only after 30 s over the limit.
            if (_throttlingQueue.Count + 1 > _generalServerSettings.GetThrottleItemLimit)
            {
                if (_stopwatch.IsRunning && _stopwatch.ElapsedMilliseconds >= _generalServerSettings.GetMillisecondsBeforeThrottling)
                {
                    return false;
                }else if(!_stopwatch.IsRunning)
                {
                    _stopwatch.Start();
                }
                return true;
            }
            // Stop pauses without resetting, so time spent over the limit adds up across separate
            // over-limit periods.
            _stopwatch.Stop();
            return true;
        }
    }
}
