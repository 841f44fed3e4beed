/*
 * Gives per-key mutual exclusion: Acquire blocks until the calling thread holds the monitor tied
 * to the key, and returns a disposable whose Dispose releases it. A shared dictionary, guarded by
 * its own lock, maps each key to its current monitor object. An entry is created on first use and
 * removed on release if no other thread holds its monitor.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ServiceBroker
{
    internal sealed class Latch<T> where T : IEquatable<T>
    {
        private readonly Dictionary<T, object> _lockedObjects = new Dictionary<T, object>();

        public IDisposable Acquire(T item)
        {
            while (true)
            {
                object monitor;
                lock (_lockedObjects)
                {
                    if (!_lockedObjects.TryGetValue(item, out monitor))
                    {
                        _lockedObjects.Add(item, monitor = new object());
                        Monitor.Enter(monitor);
                        return new LatchUnlocker(item, this, monitor);
                    }
                }

                // Waiting here, outside the dictionary lock, keeps other keys usable. While this
                // thread waits, Unlock may remove the entry, so the entry is checked again
                // afterwards. A stale monitor is released and the loop retries.
                Monitor.Enter(monitor);
                lock (_lockedObjects)
                {
                    object current;
                    if (_lockedObjects.TryGetValue(item, out current) && current == monitor)
                    {
                        return new LatchUnlocker(item, this, monitor);
                    }
                }
                Monitor.Exit(monitor);
            }
        }

        private void Unlock(T item, object actualMonitor)
        {
            Monitor.Exit(actualMonitor);
            lock (_lockedObjects)
            {
                object monitor;
                // The entry is removed only if TryEnter succeeds, meaning no other thread holds
                // the monitor at that moment. A waiter that enters it later finds the entry gone
                // and retries.
                if (_lockedObjects.TryGetValue(item, out monitor) &&
                    monitor == actualMonitor && Monitor.TryEnter(monitor))
                {
                    _lockedObjects.Remove(item);
                    Monitor.Exit(monitor);
                }
            }
        }

        private sealed class LatchUnlocker : IDisposable
        {
            private readonly T _instance;
            private readonly object _monitor;
            private Latch<T> _latch;

            public LatchUnlocker(T instance, Latch<T> latch, object monitor)
            {
                _instance = instance;
                _latch = latch;
                _monitor = monitor;
            }

            public void Dispose()
            {
                // Exchange lets only the first Dispose call reach Unlock, even if calls race.
                var targetLatch = Interlocked.Exchange(ref _latch, null);
                if (targetLatch != null)
                {
                    targetLatch.Unlock(_instance, _monitor);
                }
            }
        }
    }
}
