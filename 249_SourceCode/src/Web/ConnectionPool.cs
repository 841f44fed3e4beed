/*
 * Keeps idle connections in FIFO queues keyed by route and user, stamping each with the UTC time
 * it was pooled. TryAdd enqueues under a size cap, TryTake dequeues the oldest entry and reports
 * how long it waited, and Cleanup hands stale entries to a caller's callback. A route's shared
 * pool is just the one whose user part is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Web
{
    /// <summary>
    /// Pools connections per route, shared or per user, with the time each was pooled; a pool
    /// takes no more than its maximum size, and Cleanup hands expired connections back.
    /// </summary>
    public class ConnectionPool<T> : IConnectionPool<T>
    {
        /// <summary>
        /// An empty user marks the shared pool; Key turns it into a key ending in "|", which
        /// Cleanup tests for.
        /// </summary>
        private const string Shared = "";

        private readonly ConcurrentDictionary<string, ConcurrentQueue<KeyValuePair<DateTime, T>>> _pools =
            new ConcurrentDictionary<string, ConcurrentQueue<KeyValuePair<DateTime, T>>>(StringComparer.OrdinalIgnoreCase);

        public static readonly ConnectionPool<T> Default = new ConnectionPool<T>();

        public ConnectionPool()
        {
            MaxUserPoolSize = 10;
            MaxSharedPoolSize = 50;
        }

        public int Count
        {
            // Each queue is read at a different moment, so under concurrent use this is a
            // snapshot, not an exact total.
            get { return _pools.Values.Sum(pool => pool.Count); }
        }

        public int MaxUserPoolSize { get; set; }

        public int MaxSharedPoolSize { get; set; }

        public bool TryTake(string route, out T connection, out TimeSpan pooledDuration)
        {
            return TryTake(route, Shared, out connection, out pooledDuration);
        }

        public bool TryTake(string route, string user, out T connection, out TimeSpan pooledDuration)
        {
            ConcurrentQueue<KeyValuePair<DateTime, T>> pool;
            KeyValuePair<DateTime, T> entry;
            if (_pools.TryGetValue(Key(route, user), out pool) && pool.TryDequeue(out entry))
            {
                connection = entry.Value;
                // Entries come out oldest first; one pooled at 10:00:00 and taken at 10:00:30
                // reports 30 seconds.
                pooledDuration = DateTime.UtcNow - entry.Key;
                return true;
            }

            connection = default(T);
            pooledDuration = TimeSpan.Zero;
            return false;
        }

        public bool TryAdd(string route, T connection)
        {
            return TryAdd(route, Shared, connection);
        }

        public bool TryAdd(string route, string user, T connection)
        {
            var pool = _pools.GetOrAdd(Key(route, user), key => new ConcurrentQueue<KeyValuePair<DateTime, T>>());
            // A null or empty user gets the shared cap (50 by default), any other user the
            // per-user cap (10).
            if (pool.Count >= (String.IsNullOrEmpty(user) ? MaxSharedPoolSize : MaxUserPoolSize))
                return false;

            pool.Enqueue(new KeyValuePair<DateTime, T>(DateTime.UtcNow, connection));
            return true;
        }

        public void Cleanup(TimeSpan maxUserDuration, Action<T> onUserExpired, TimeSpan maxSharedDuration, Action<T> onSharedExpired)
        {
            foreach (var pair in _pools)
            {
                bool shared = pair.Key.EndsWith("|", StringComparison.Ordinal);
                TimeSpan maxDuration = shared ? maxSharedDuration : maxUserDuration;
                Action<T> onExpired = shared ? onSharedExpired : onUserExpired;
                // Taking the count first keeps live entries that are put back from being visited
                // again in the same pass.
                int count = pair.Value.Count;
                KeyValuePair<DateTime, T> entry;
                while (count-- > 0 && pair.Value.TryDequeue(out entry))
                {
                    // Expired entries leave the pool, and are simply dropped when the callback is
                    // null; live ones go back to the tail.
                    if (DateTime.UtcNow - entry.Key > maxDuration)
                        onExpired?.Invoke(entry.Value);
                    else
                        pair.Value.Enqueue(entry);
                }
            }
        }

        public void Clear()
        {
            // Pooled connections are dropped without any callback.
            _pools.Clear();
        }

        private static string Key(string route, string user)
        {
            // Keys compare case-insensitively; route "A" with user null gives "A|", with user
            // "bob" gives "A|bob".
            return (route ?? Shared) + "|" + (user ?? Shared);
        }
    }
}
