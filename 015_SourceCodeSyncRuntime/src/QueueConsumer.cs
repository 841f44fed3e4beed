using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime
{
    /// <summary>
    /// A queue worked off by a fixed number of consumers: each item added is handed to the consume
    /// action by the first consumer free, so no more than that many run at once.
    /// </summary>
    internal sealed class QueueConsumer<T> : IDisposable
    {
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();
        private readonly Task[] _consumers;

        public QueueConsumer(Action<T> consume, int consumerCount)
        {
            _consumers = Enumerable.Range(0, Math.Max(1, consumerCount))
                .Select(_ => Task.Factory.StartNew(() =>
                {
                    foreach (T item in _queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            consume(item);
                        }
                        catch (Exception)
                        {
                            // The consume action records its own failures; the consumer goes on
                            // with the next item.
                        }
                    }
                }, TaskCreationOptions.LongRunning))
                .ToArray();
        }

        public void Add(T item)
        {
            _queue.Add(item);
        }

        /// <summary>
        /// Takes no more items; those already queued are still worked off.
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }
}
