/*
 * Retry loops for synchronous work. The action runs, and on any exception the realized primitive
 * decides whether to rethrow, or to run its callback and try again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.AAD.Elephant
{
    public static partial class RetryPrimitive
    {
        /// <summary>
        /// Checks the arguments, then runs with no cancellation.
        /// </summary>
        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, Action action)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            await ExecuteActionAsync(primitive, CancellationToken.None, action)
                    .ConfigureAwait(false);
        }

        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, CancellationToken cancellationToken, Action action)
        {
            // The primitive is realized once per call, so retry counts cover only the attempts
            // made by this call.
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                // Cancellation is checked before every attempt, including the first, and outside
                // the try. There is no wait between attempts beyond what the callback awaits.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    action();
                    break;
                }
                catch (Exception exception)
                {
                    // Cancellation exceptions thrown by the action reach the predicates like any
                    // other exception. A refusal rethrows with the original stack.
                    if (!retryPrimitive.ShouldRetry(exception))
                        throw;
                    // An exception thrown by the callback leaves the catch block and ends the
                    // whole call.
                    await retryPrimitive.OnRetryAsync(exception, cancellationToken)
                            .ConfigureAwait(false);
                }
            }
        }

        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, Func<TResult> action)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            return await ExecuteActionAsync(primitive, CancellationToken.None, action)
                           .ConfigureAwait(false);
        }

        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, CancellationToken cancellationToken, Func<TResult> action)
        {
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Returning from inside the try ends the loop on the first success.
                    return action();
                }
                catch (Exception exception)
                {
                    if (!retryPrimitive.ShouldRetry(exception))
                        throw;
                    await retryPrimitive.OnRetryAsync(exception, cancellationToken)
                            .ConfigureAwait(false);
                }
            }
        }
    }
}
