/*
 * Async versions of the retry loops, for actions that return Task or Task<TResult>, with or
 * without a token passed to the action. Each overload without a token checks its arguments and
 * forwards with no cancellation. Each token overload realizes one primitive and loops: check
 * cancellation, await the action, and on failure either rethrow or run the retry callback and try
 * again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.AAD.Elephant
{
    public static partial class RetryPrimitive
    {
        /// <summary>
        /// Checking here makes a null action fail at once instead of throwing inside the loop,
        /// where it would be offered to the predicates.
        /// </summary>
        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, Func<Task> action)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            await ExecuteActionAsync(primitive, CancellationToken.None, action)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// With a RetryDecision, each call gets a fresh primitive, so counts start at zero for
        /// every call.
        /// </summary>
        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, CancellationToken cancellationToken, Func<Task> action)
        {
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                // A canceled token throws here, outside the try, so that exception is never
                // offered to the predicates.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Awaiting inside the try lets both a synchronous throw from action() and a
                    // faulted task reach the retry decision.
                    await action()
                            .ConfigureAwait(false);
                    break;
                }
                catch (Exception exception)
                {
                    if (!retryPrimitive.ShouldRetry(exception))
                        throw;
                    // The same token is handed on to the callback.
                    await retryPrimitive.OnRetryAsync(exception, cancellationToken)
                            .ConfigureAwait(false);
                }
            }
        }

        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, Func<CancellationToken, Task> action)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            await ExecuteActionAsync(primitive, CancellationToken.None, action)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Here the token is both checked between attempts and passed to every attempt of the
        /// action.
        /// </summary>
        public static async Task ExecuteActionAsync(this IRetryPrimitive primitive, CancellationToken cancellationToken, Func<CancellationToken, Task> action)
        {
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Each attempt calls the action again, so a retry works on a new task rather
                    // than re-awaiting the failed one.
                    await action(cancellationToken)
                            .ConfigureAwait(false);
                    break;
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

        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, Func<Task<TResult>> func)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            return await ExecuteActionAsync(primitive, CancellationToken.None, func)
                           .ConfigureAwait(false);
        }

        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, CancellationToken cancellationToken, Func<Task<TResult>> func)
        {
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // The await is needed: returning the task without awaiting it would let its
                    // fault skip the catch and the retry.
                    return await func()
                                   .ConfigureAwait(false);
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

        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, Func<CancellationToken, Task<TResult>> func)
        {
            if (primitive == null)
                throw new ArgumentNullException(nameof(primitive));
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            return await ExecuteActionAsync(primitive, CancellationToken.None, func)
                           .ConfigureAwait(false);
        }

        /// <summary>
        /// This is the generic form of the loop that passes the token. The first successful result
        /// is returned, and no later attempt starts.
        /// </summary>
        public static async Task<TResult> ExecuteActionAsync<TResult>(this IRetryPrimitive primitive, CancellationToken cancellationToken, Func<CancellationToken, Task<TResult>> func)
        {
            RealizedRetryPrimitive retryPrimitive = primitive.RealizePrimitive();
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    return await func(cancellationToken)
                                   .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    // Once the predicates decline, the last exception is rethrown unchanged, not
                    // wrapped.
                    if (!retryPrimitive.ShouldRetry(exception))
                        throw;
                    await retryPrimitive.OnRetryAsync(exception, cancellationToken)
                            .ConfigureAwait(false);
                }
            }
        }
    }
}
