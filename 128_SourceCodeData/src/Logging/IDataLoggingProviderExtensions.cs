using System;
using System.Diagnostics;

namespace SourceCode.Data.Logging
{
    using SourceCode.Net.TransientFaultRecovery;

    /// <summary>Contains extension methods for manipulating the <see cref="IDataLoggingProvider"/> type.</summary>
    public static class IDataLoggingProviderExtensions
    {
        /// <summary>Executes the <paramref name="action"/> on the <paramref name="provider"/> using the supplied <paramref name="retryPolicy"/>.</summary>
        /// <param name="provider">The <see cref="IDataLoggingProvider"/>.</param>
        /// <param name="retryPolicy">The retry policy.</param>
        /// <param name="action">The action to execute.</param>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is <see langword="null"/>.</exception>
        [DebuggerNonUserCode]
        public static void ExecuteAction(this IDataLoggingProvider provider, RetryPolicy retryPolicy, Action action)
        {
            // The check runs here because the null result returned by the wrapper below would
            // otherwise hide a missing action until the retry loop calls it. A null provider or
            // retryPolicy is rejected by the generic overload instead.
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // The action is adapted to a Func<object> returning null, so both overloads share one
            // retry loop and one logging path.
            provider.ExecuteAction<object>(retryPolicy, () =>
            {
                action();
                return null;
            });
        }

        /// <summary>Executes the <paramref name="func"/> on the <paramref name="provider"/> using the supplied <paramref name="retryPolicy"/>.</summary>
        /// <param name="provider">The <see cref="IDataLoggingProvider"/>.</param>
        /// <param name="retryPolicy">The retry policy.</param>
        /// <param name="func">The function to execute.</param>
        /// <exception cref="ArgumentNullException"><paramref name="func"/> is <see langword="null"/> or <paramref name="retryPolicy"/> is <see langword="null"/> or <paramref name="provider"/> is <see langword="null"/>.</exception>
        [DebuggerNonUserCode]
        public static TResult ExecuteAction<TResult>(this IDataLoggingProvider provider, RetryPolicy retryPolicy, Func<TResult> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            if (retryPolicy == null)
                throw new ArgumentNullException(nameof(retryPolicy));

            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            // The predicate is fetched once per call, and every failed attempt in this loop is
            // judged by it.
            var shouldRetry = retryPolicy.GetShouldRetry();
            var result = default(TResult);

            // The scope brackets every attempt, including retries, so the log shows one transient
            // loop per call and not one per attempt. Disposing it closes the loop even when a
            // permanent failure propagates.
            using (provider.TransientLoopStart())
            {
                // The loop has no attempt limit or delay of its own. It ends only when func
                // succeeds or the predicate returns false, so any bound or back-off must come from
                // the predicate.
                while (true)
                {
                    try
                    {
                        result = func();
                        break;
                    }
                    catch (Exception exception) when (ShouldRetry(provider, shouldRetry, exception))
                    {
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This is called from an exception filter, so it runs before the stack unwinds. A false
        /// result lets the original exception propagate unchanged, after it has been logged as
        /// permanent.
        /// </summary>
        private static bool ShouldRetry(IDataLoggingProvider provider, Func<Exception, bool> shouldRetry, Exception exception)
        {
            var result = shouldRetry(exception);

            if (result)
            {
                // Only the message is logged, not the exception type or stack.
                provider.TransientFailure(exception.Message);
            }
            else
            {
                provider.PermanentFailure(exception.Message);
            }

            return result;
        }
    }
}
