/*
 * Exercises the concurrent priority queue, the lock-free queue and stack, the worker queue, the
 * lock manager and the cache. Each test builds its own instance, drives it through a fixed order
 * of calls and asserts on the results, so no state is shared between tests. The nested helper
 * types subclass library bases to reach protected hooks. Work and CountingQueue add key equality,
 * a gate that holds execution and a run counter. Manager and Session expose the lock-item table
 * and a session's lock item.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Caching;
using SourceCode.Collections.Concurrent;
using SourceCode.Threading;
using Xunit;

namespace SourceCode.Tests
{
    public class CollectionsAndThreadingTests
    {
        [Fact]
        public void PriorityQueueHandsOutHigherPrioritiesFirst()
        {
            // The comparer ranks Sync above Async, so "caller waiting" comes out first even though
            // "background" was enqueued before it.
            var queue = new LimitedPriorityConcurrentQueue<string, OperationSyncOption>(OperationSyncOptionComparer.Default);
            queue.Enqueue("background", OperationSyncOption.Async);
            queue.Enqueue("caller waiting", OperationSyncOption.Sync);

            string value;
            OperationSyncOption priority;
            Assert.True(queue.TryDequeue(out value, out priority));
            Assert.Equal("caller waiting", value);
            Assert.Equal(OperationSyncOption.Sync, priority);
            Assert.True(queue.TryDequeue(out value, out priority));
            Assert.Equal("background", value);
            // On an empty queue TryDequeue returns false instead of blocking or throwing.
            Assert.False(queue.TryDequeue(out value, out priority));
        }

        [Fact]
        public void PendingDequeueCompletesWhenAnItemArrives()
        {
            // With the converter built from 2, priority 1 is accepted below and priority 3 throws
            // ArgumentOutOfRangeException.
            var queue = new LimitedPriorityConcurrentQueue<int, int>(new IntegralPriorityConverter(2));
            // On an empty queue BeginDequeue returns an unfinished async result; no callback or
            // state object is passed.
            var pending = queue.BeginDequeue(null, null);
            Assert.False(pending.IsCompleted);

            queue.Enqueue(42, 1);

            int value, priority;
            // EndDequeue takes that same async result and hands back the item whose Enqueue
            // completed it.
            Assert.True(queue.EndDequeue(pending, out value, out priority));
            Assert.Equal(42, value);
            Assert.Throws<ArgumentOutOfRangeException>(() => queue.Enqueue(1, 3));
        }

        [Fact]
        public void LockFreeQueueAndStackKeepTheirOrder()
        {
            var queue = new SourceCode.Collections.Concurrent.ConcurrentQueue<int>();
            var stack = new SourceCode.Collections.Concurrent.ConcurrentStack<int>();
            // Both collections receive 1, 2, 3: the queue must give them back first-in first-out,
            // the stack last-in first-out.
            for (int i = 1; i <= 3; i++) { queue.Enqueue(i); stack.Push(i); }

            Assert.Equal(new[] { 1, 2, 3 }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
            Assert.Equal(new[] { 3, 2, 1 }, new[] { stack.Pop(), stack.Pop(), stack.Pop() });
            int none;
            // Once drained, TryDequeue reports false and the stack's Count is zero.
            Assert.False(queue.TryDequeue(out none));
            Assert.Equal(0, stack.Count);
        }

        private class Work : AsyncWorkItem
        {
            public readonly string Key;
            public Work(string key) { Key = key; }
            /// <summary>
            /// Equality is by Key alone, so two separately built items with the same key are equal;
            /// the duplicate check in the worker test depends on this.
            /// </summary>
            public override bool Equals(object obj) { return obj is Work && ((Work)obj).Key == Key; }
            public override int GetHashCode() { return Key.GetHashCode(); }
        }

        private class CountingQueue : AsyncSyncWorkerQueue<Work>
        {
            public int Runs;
            /// <summary>
            /// Starts signalled so items run freely; the test resets it to hold the first item
            /// inside OnExecuteItem while an equal one is offered.
            /// </summary>
            public readonly ManualResetEvent Gate = new ManualResetEvent(true);
            public CountingQueue() : base(2) { }
            /// <summary>
            /// Interlocked because the test thread reads Runs while items execute elsewhere.
            /// </summary>
            protected override void OnExecuteItem(Work workItem) { Gate.WaitOne(); Interlocked.Increment(ref Runs); }
        }

        [Fact]
        public void WorkerQueueRunsEqualItemsOnceAndWaitsForSyncCallers()
        {
            using (var queue = new CountingQueue())
            {
                // Closing the gate keeps the first "deploy" item pending when the second, equal
                // one arrives.
                queue.Gate.Reset();
                Assert.True(queue.Execute(new Work("deploy"), OperationSyncOption.Async));
                // The equal item is refused with false while the first is still held, so "deploy"
                // runs only once.
                Assert.False(queue.Execute(new Work("deploy"), OperationSyncOption.Async));
                queue.Gate.Set();

                Assert.True(queue.Execute(new Work("other"), OperationSyncOption.Sync));
                // Gives the released "deploy" item up to five seconds to finish: one "deploy" plus
                // one "other" makes Runs equal 2.
                SpinWait.SpinUntil(() => queue.Runs == 2, 5000);

                Assert.Equal(2, queue.Runs);
            }
        }

        private class Manager : LockManagerBase<int, List<string>>
        {
            /// <summary>
            /// The loader builds a list holding "item " plus the id, so tests can see what was
            /// loaded for a key.
            /// </summary>
            public Manager(bool preserve) : base(preserve, id => new List<string> { "item " + id }) { }
            /// <summary>
            /// Exposes the protected table so the test can check that it empties once every session
            /// is disposed.
            /// </summary>
            public int Count { get { return _lockItems.Count; } }
            /// <summary>
            /// Returning Session lets tests reach the underlying lock item of a session.
            /// </summary>
            protected override LockSession<int, List<string>> CreateLockSession(LockItem<int, List<string>> lockItem) { return new Session(lockItem); }
        }

        private class Session : LockSession<int, List<string>>
        {
            public Session(LockItem<int, List<string>> item) : base(item) { }
            public LockItem<int, List<string>> LockItem { get { return Item; } }
        }

        [Fact]
        public void LockManagerGivesOneSessionAtATimeAndLoadsTheItem()
        {
            var manager = new Manager(false);
            using (var first = manager.AcquireLock(7))
            {
                Assert.True(first.IsLocked);
                Assert.Equal("item 7", first.LockedItem[0]);

                // A second session on the same key 7 while the first still holds the lock.
                using (var second = manager.AcquireLockSession(7, null, true, false))
                {
                    Assert.False(second.TryLock());

                    first.Unlock();
                    // After the first session unlocks, the second acquires the lock and sees the
                    // very same list instance, so the item is loaded once per key and shared.
                    Assert.True(second.TryLock());
                    Assert.Same(first.LockedItem, second.LockedItem);
                }
            }

            // With preserve false and both sessions disposed, the manager keeps no entry for key
            // 7.
            Assert.Equal(0, manager.Count);
        }

        [Fact]
        public void OnlyTheOwningSessionCanReleaseALock()
        {
            var manager = new Manager(true);
            using (var owner = manager.AcquireLock(1))
            using (var other = manager.AcquireLockSession(1, null, true, false))
            {
                // Unlocking a session that never held the lock returns without throwing.
                Assert.Equal(1, other.Unlock());
                // Calling the lock item's Unlock directly with the non-owning session throws, and
                // the owner still holds the lock afterwards.
                var ex = Assert.Throws<InvalidOperationException>(() => ((Session)owner).LockItem.Unlock(false, other));
                Assert.Equal("The session is not the owner of the lock.", ex.Message);
                Assert.True(owner.IsLocked);
            }
        }

        [Fact]
        public void CacheEvictsTheLeastRecentlyUsedEntry()
        {
            using (var cache = new Cache<string, int>(2))
            {
                cache["a"] = 1;
                cache["b"] = 2;
                // Reading "a" makes it the most recently used entry. Adding "c" to the full
                // two-entry cache therefore evicts "b", leaving "a" and "c".
                Assert.Equal(1, cache["a"]);
                cache["c"] = 3;

                int value;
                Assert.False(cache.TryGetValue("b", out value));
                Assert.True(cache.TryGetValue("a", out value));
                Assert.Equal(2, cache.Count);
            }
        }

        [Fact]
        public void CacheDropsEntriesTheExpiryFunctionRejects()
        {
            // The expiry function rejects negative values. The test expects "stale" to be gone on
            // read although the hourly check has not run.
            using (var cache = new Cache<string, int>(0, null, TimeSpan.FromHours(1), (k, v) => v < 0))
            {
                cache["ok"] = 1;
                cache["stale"] = -1;

                int value;
                Assert.False(cache.TryGetValue("stale", out value));
                Assert.True(cache.TryGetValue("ok", out value));
                Assert.Equal(1, cache.Count);
            }
        }

        [Fact]
        public void CacheWithoutACheckIntervalStillAsksTheExpiryFunction()
        {
            // A zero check interval still leaves the expiry function applied on read.
            using (var cache = new Cache<string, int>(0, null, TimeSpan.Zero, (k, v) => v < 0))
            {
                cache["stale"] = -1;

                int value;
                Assert.False(cache.TryGetValue("stale", out value));
            }
        }
    }
}
