// Stand-in for the Enterprise Library transient fault handling block (not served here): see the project file.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Runs an action again after a transient failure, as long as the retry strategy allows.
    /// </summary>
    public class RetryPolicy
    {
        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, RetryStrategy retryStrategy)
        {
            ErrorDetectionStrategy = errorDetectionStrategy ?? throw new ArgumentNullException(nameof(errorDetectionStrategy));
            RetryStrategy = retryStrategy ?? throw new ArgumentNullException(nameof(retryStrategy));
        }

        public ITransientErrorDetectionStrategy ErrorDetectionStrategy { get; }

        public RetryStrategy RetryStrategy { get; }

        public async Task ExecuteAsync(Func<Task> taskAction, CancellationToken cancellationToken)
        {
            if (taskAction == null)
            {
                throw new ArgumentNullException(nameof(taskAction));
            }

            for (int retryCount = 0; ; retryCount++)
            {
                TimeSpan delay = TimeSpan.Zero;
                try
                {
                    await taskAction().ConfigureAwait(false);
                    return;
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested
                    && ErrorDetectionStrategy.IsTransient(ex)
                    && RetryStrategy.ShouldRetry(retryCount, out delay))
                {
                }

                // No Retrying event is raised before the wait, unlike the Enterprise Library
                // policy, which reports each retry's count, delay and exception.
                if (!(retryCount == 0 && RetryStrategy.FastFirstRetry))
                {
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
