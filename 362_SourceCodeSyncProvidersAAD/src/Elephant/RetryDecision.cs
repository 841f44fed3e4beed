/*
 * Base for retry policies: the subclass judges the exception, while the shared predicate first
 * caps retries at RetryCount.
 */
using System;
using SourceCode.Sync.Providers.AAD.Config;

namespace SourceCode.Sync.Providers.AAD.Elephant
{
    /// <summary>
    ///     Basic Retry Primitives
    /// </summary>
    internal abstract class RetryDecision : IRetryPrimitive
    {
        public const int          DefaultRetryCount = 10;
        private readonly Func<RealizedRetryPrimitive, bool> _delegate;

        public int RetryCount { get; set; }

        protected RetryDecision(int retryCount)
        {
            if (retryCount < 0)
                throw new ArgumentOutOfRangeException(nameof(retryCount));

            // RetryCount is read each time the predicate runs, so later changes apply. With a cap
            // of 2, the third failure stops without calling ShouldRetry.
            _delegate = primitive => primitive.RetryCount < RetryCount && ShouldRetry(primitive);

            RetryCount = retryCount;
        }

        public virtual RealizedRetryPrimitive RealizePrimitive() => new RealizedRetryPrimitive(_delegate);
        protected abstract bool ShouldRetry(RealizedRetryPrimitive primitive);
    }
}
