/*
 * Holds the retry state for one run of an operation. It keeps an ordered list of should-retry
 * predicates, each paired with an optional async callback, and a retry count for each predicate.
 * ShouldRetry stores the exception and asks the predicates in order, and the first one that agrees
 * picks the callback that OnRetryAsync then runs, so the two must be called in that order. Combine
 * flattens several primitives into one list; the retry loops keep one copy of this mutable struct
 * in a local variable for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.AAD.Elephant
{
    public struct RealizedRetryPrimitive
    {
        /// <summary>
        /// These four arrays run in parallel, so index i of each describes one predicate. A null
        /// callback array marks the default, empty value.
        /// </summary>
        private readonly Func<RealizedRetryPrimitive, CancellationToken, Task>[] _onRetryAsync;
        private readonly Func<RealizedRetryPrimitive, bool>[]                    _shouldRetry;
        /// <summary>
        /// For each predicate, this holds the index of the callback to run when that predicate
        /// matches, or -1 when there is none.
        /// </summary>
        private readonly int[]                                                   _onRetryIndices;
        private readonly int[]                                                   _retryCounts;

        /// <summary>
        /// This is the callback index chosen by the last matching predicate. Before any match it
        /// points at the first non-null callback, or is -1.
        /// </summary>
        private volatile int _nextOnRetryIndex;
        /// <summary>
        /// This is set before each predicate is called, so RetryCount read inside that predicate
        /// reports its own count before this attempt's increment. It is reset to -1 when no
        /// predicate matches, which makes RetryCount 0.
        /// </summary>
        private volatile int _previousShouldRetryIndex;
        private volatile int _totalRetryCount;

        public bool IsEmpty => _onRetryAsync == null;

        public int RetryCount => _previousShouldRetryIndex != -1 ? _retryCounts[_previousShouldRetryIndex] : 0;

        public Exception Exception { get; private set; }

        public IEnumerable<Exception> AllExceptions
        {
            get
            {
                if (Exception == null)
                    yield break;

                // The walk is depth-first. An AggregateException yields all of its inner
                // exceptions, last first because of the stack, while other exceptions follow their
                // single InnerException chain.
                Stack<Exception> exceptions = new Stack<Exception>();
                exceptions.Push(Exception);
                while (exceptions.Count > 0)
                {
                    Exception current = exceptions.Pop();
                    yield return current;

                    if (current is AggregateException aggregateException)
                        foreach (var innerException in aggregateException.InnerExceptions)
                            exceptions.Push(innerException);
                    else if (current.InnerException != null)
                        exceptions.Push(current.InnerException);
                }
            }
        }

        private RealizedRetryPrimitive(Func<RealizedRetryPrimitive, bool>[] shouldRetry, Func<RealizedRetryPrimitive, CancellationToken, Task>[] onRetryAsync, int[] onRetryIndices,
                                       int nextOnRetryIndex)
        {
            _shouldRetry          = shouldRetry ?? throw new ArgumentNullException(nameof(shouldRetry));
            _onRetryAsync         = onRetryAsync ?? throw new ArgumentNullException(nameof(onRetryAsync));
            _onRetryIndices       = onRetryIndices ?? throw new ArgumentNullException(nameof(onRetryIndices));
            _nextOnRetryIndex     = nextOnRetryIndex;
            _previousShouldRetryIndex = -1;
            _retryCounts          = new int[shouldRetry.Length];
            _totalRetryCount      = 0;
            Exception             = null;
        }

        public RealizedRetryPrimitive(Func<RealizedRetryPrimitive, bool> shouldRetry)
                : this(shouldRetry, null) { }

        public RealizedRetryPrimitive(Func<RealizedRetryPrimitive, bool> shouldRetry, Func<RealizedRetryPrimitive, CancellationToken, Task> onRetryAsync)
        {
            _shouldRetry              = new[] { shouldRetry };
            _onRetryAsync             = new[] { onRetryAsync };
            // A missing callback gives index -1, so OnRetryAsync does nothing. A null predicate is
            // stored as is and skipped by ShouldRetry.
            _nextOnRetryIndex         = onRetryAsync == null ? -1 : 0;
            _onRetryIndices           = new[] { _nextOnRetryIndex };
            _previousShouldRetryIndex = -1;
            _retryCounts              = new int[1];
            _totalRetryCount          = 0;
            Exception                 = null;
        }

        public bool ShouldRetry(Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));

            if (IsEmpty)
                return false;

            for (int index = 0; index < _shouldRetry.Length; index++)
            {
                Func<RealizedRetryPrimitive, bool> shouldRetry = _shouldRetry[index];
                _previousShouldRetryIndex = index;

                // Passing this gives the predicate a copy of the struct that sees the current
                // Exception and index, while the counts array is shared by reference.
                if (shouldRetry != null &&
                    shouldRetry(this))
                {
                    _nextOnRetryIndex = _onRetryIndices[index];
                    // The non-short-circuit & makes both counters advance. The result is true
                    // unless a counter has wrapped to a negative value.
                    return Interlocked.Increment(ref _totalRetryCount) >= 0 &
                           Interlocked.Increment(ref _retryCounts[index]) >= 0;
                }
            }

            _previousShouldRetryIndex = -1;
            return false;
        }

        public async Task OnRetryAsync(Exception exception, CancellationToken cancellationToken)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            int nextOnRetryIndex = _nextOnRetryIndex;

            // Nothing runs when the matched predicate has no callback, or when the primitive is
            // empty.
            if (nextOnRetryIndex == -1 ||
                IsEmpty)
                return;

            await _onRetryAsync[nextOnRetryIndex](this, cancellationToken)
                    .ConfigureAwait(false);
        }

        public static RealizedRetryPrimitive Combine(IReadOnlyList<RealizedRetryPrimitive> primitives)
        {
            if (primitives == null)
                throw new ArgumentNullException(nameof(primitives));

            int amount = 0;
            foreach (RealizedRetryPrimitive primitive in primitives)
                if (!primitive.IsEmpty)
                    amount += primitive._onRetryAsync.Length;

            Func<RealizedRetryPrimitive, CancellationToken, Task>[] onRetries      = new Func<RealizedRetryPrimitive, CancellationToken, Task>[amount];
            Func<RealizedRetryPrimitive, bool>[]                shouldRetries = new Func<RealizedRetryPrimitive, bool>[amount];
            int[]                                               onRetryIndices    = new int[amount];

            // The slots are filled from the end, so each slot takes the nearest callback at or
            // after it. Example: if A has a callback and B has none, B's slot gets -1 and A's gets
            // 0; if A lacks one and B has one, both slots get 1. The final value, the index of the
            // first non-null callback, seeds the index of the next callback to run.
            int onRetryIndex = -1;
            int index        = amount - 1;
            for (int i = primitives.Count - 1; i >= 0; i--)
            {
                RealizedRetryPrimitive primitive = primitives[i];
                for (int j = (primitive.IsEmpty ? 0 : primitive._onRetryAsync.Length) - 1; j >= 0; j--)
                {
                    if (primitive._onRetryAsync[j] != null)
                        onRetryIndex = index;
                    onRetryIndices[index] = onRetryIndex;
                    shouldRetries[index]  = primitive._shouldRetry[j];
                    onRetries[index]      = primitive._onRetryAsync[j];

                    index--;
                }
            }

            return new RealizedRetryPrimitive(shouldRetries, onRetries, onRetryIndices, onRetryIndex);
        }
    }
}
