namespace SourceCode.Threading
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Linq;

    using SourceCode.Collections.Concurrent;

    public static partial class ThreadingExtensions
    {
        /// <summary>
        /// WaitHandle.WaitAny accepts at most 64 handles.
        /// </summary>
        const int MaxWaitHandleCount = 64;

        /// <summary>
        /// Provides an IEnumerable that will enumerate over the IAsyncResult objects when they complete (in an unspecified order), up to 64 concurrent waits.
        /// </summary>
        /// <param name="results">The system async results to wait on.</param>
        public static IEnumerable<IAsyncResult> WaitAll(this IEnumerable<IAsyncResult> results)
        {
            results = results ?? Enumerable.Empty<IAsyncResult>();

            var count = MaxWaitHandleCount;
            var countable = results as ICollection;
            // A known-size collection smaller than the limit sizes the arrays exactly. For an
            // empty one both loops are skipped and nothing is yielded.
            if (countable != null && countable.Count < MaxWaitHandleCount)
            {
                count = countable.Count;
            }

            // NOTE:  Handles are set to a dummy value when the respective IAsyncResult object has been
            //        returned.  The number of actual elements in the array at any,
            //        point in time during the loop represent the number of waiting results.
            var waitHandles = new WaitHandle[count];
            var asyncResults = new IAsyncResult[count];
            int elementCount = 0;

            int index = 0;
            foreach (var current in results)
            {
                // With all slots in use, one finished result is yielded first, and its slot then
                // takes the current result, so at most 64 waits are pending.
                if (elementCount == waitHandles.Length)
                {
                    // When the array is full, we need to wait for one to be returned,
                    // yield it to the caller, and continue
                    index = WaitHandle.WaitAny(waitHandles);

                    // Swap the WaitHandle as it has been returned
                    Interlocked.Exchange(ref waitHandles[index], _padHandle);

                    // Forget the IAsyncResult because it is handed to the caller
                    IAsyncResult item = Interlocked.Exchange(ref asyncResults[index], null);

                    // Return it to the caller
                    yield return item;

                    // Put the current result in the freed position of the array
                    asyncResults[index] = current;
                    waitHandles[index] = current.AsyncWaitHandle;
                    // elementCount stays at capacity because a slot was reused, not added.
                    continue;
                }

                asyncResults[index] = current;
                waitHandles[index] = current.AsyncWaitHandle;

                ++index;
                ++elementCount;
            }

            // All items are now in the wait list waiting on a result, so we'll wait on them all
            if (waitHandles.Length > elementCount)
            {
                // Drops the unused tail slots, which are still null; WaitAny rejects null entries.
                Array.Resize(ref waitHandles, elementCount);
            }

            while (elementCount > 0)
            {
                // Returned slots hold _padHandle, which never signals, so WaitAny cannot pick them
                // again. With 3 results this loop waits 3 times.
                index = WaitHandle.WaitAny(waitHandles);
                --elementCount;

                Interlocked.Exchange(ref waitHandles[index], _padHandle);

                IAsyncResult item = asyncResults[index];

                // Return it to the caller
                yield return item;
            }
        }

        // Never signaled; takes the place of wait handles whose results have been returned
        static readonly ManualResetEvent _padHandle = new ManualResetEvent(false);
    }
}
