using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Reflection
{
    public class RetryableExecution
    {
        public delegate object RetryableMethod(Dictionary<string,string> parameters);

        public delegate bool ConditionDelegate(Exception exception);

        public RetryableExecution()
        : this(Settings.DefaultRetryCount, Settings.DefaultRetryDelay)
        {
        }

        public RetryableExecution(int retryCount, int retryDelay)
        {
            // Set before any caller can assign a custom Condition, so BasicCondition is the
            // default.
            Condition = BasicCondition;
            RetryCount = retryCount;
            RetryDelay = retryDelay;
        }

        public RetryableExecution(RetryableMethod method, int retryCount, int retryDelay)
        : this(retryCount, retryDelay)
        {
            RetryMethod = method;
        }

        /// <summary>
        /// Starts true and is only ever set to false, so reuse of one instance keeps an earlier
        /// failure.
        /// </summary>
        public bool RetrySucceeded { get; set; } = true;

        /// <summary>
        /// A method that is executed to determine whether an exception can be retried.
        /// </summary>
        /// <remarks>Default is BasicCondition.</remarks>
        public ConditionDelegate Condition { get; set; }

        /// <summary>
        /// Gets last exception captured during the execution of retry including all the attempts.
        /// </summary>
        public Exception LastException { get; private set; }

        public bool LogError { get; set; }

        public bool LogWarning { get; set; }

        /// <summary>
        /// Parameters to pass to the retryable method.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// The amount of times to retry.
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// The amount of delay between the initial execution and the retry.
        /// </summary>
        public int RetryDelay { get; set; }

        /// <summary>
        /// Indicates whether the execution should be retried based on the <see cref="Condition"/>
        /// or will only be retried when <see cref="RetryCount"/> is greater than zero.
        /// </summary>
        public static bool Enabled
        {
            get => Settings.RetryableExecutionEnabled;
            set => Settings.RetryableExecutionEnabled = value;
        }

        /// <summary>
        /// Exception message patterns - if thrown causes retry. Additional check on top of Condition
        /// </summary>
        public string[] RetryExceptionMessages { get; set; } = null;

        /// <summary>
        /// A method that is executed based on whether the <see cref="Condition"/> returns <see langword="true"/>.
        /// </summary>
        public RetryableMethod RetryMethod { get; set; }

        /// <summary>
        /// Executes the method based on whether the <see cref="Condition"/> returns <see langword="true"/>.
        /// </summary>
        /// <returns>The result of <see cref="RetryMethod"/> or <see langword="null"/> if this execution is not retryable.</returns>
        public object Execute()
        {
            try
            {
                return ExecuteRetryable(RetryMethod);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not successfully execute '{ (RetryMethod != null ? RetryMethod.Method.Name : string.Empty)}'. Exception: {ex.Message}");

                return null;
            }
        }

        /// <summary>
        /// Retries on any exception when RetryExceptionMessages is null, since the null-conditional
        /// comparison is then not false; otherwise needs a pattern in the outer or first inner
        /// message.
        /// </summary>
        bool BasicCondition(Exception ex)
        {
            Log.WriteDebug("Start");
            string innerException = ex.InnerException?.Message ?? string.Empty;
            if (RetryExceptionMessages?.Any(message => ex.Message.Contains(message) || innerException.Contains(message)) == false)
            {
                return false;
            }

            Log.WriteDebug("Exception is retryable.");
            return true;
        }

        private object ExecuteRetryable(RetryableMethod method, int retryCount = 0)
        {
            try
            {
                return method(Parameters);
            }
            catch (Exception ex)
            {
                Log.Write($"Failed executing '{method.Method.Name}'. Exception: {ex.Message}");
                LastException = ex;

                // Condition runs even when the count is already exhausted, so its debug logging
                // appears on every failure.
                var shouldRetry = (Enabled && Condition(ex));
                Log.Write($"shouldRetry based on condition: {shouldRetry}");

                // retryCount counts retries already made, so total calls are at most RetryCount +
                // 1; with RetryCount 2: call, retry 1, retry 2, then give up.
                if (retryCount >= RetryCount || !shouldRetry)
                {
                    RetrySucceeded = false;
                    string message = $"Method {method.Method.Name} will not retry.";
                    if (!shouldRetry)
                    {
                        message += " Retry condition not met.";
                    }
                    else if (retryCount >= RetryCount)
                    {
                        message += " Retry count exceeded.";
                    }
                    if (LogError)
                    {
                        Log.WriteError(message);
                    }
                    else if (LogWarning)
                    {
                        Log.WriteWarning(message);
                    }
                    else
                    {
                        Log.Write(message);
                    }

                    // Null is returned both for a failed run and for a method that legitimately
                    // returned null; check RetrySucceeded or LastException to tell them apart.
                    return null;
                }
                retryCount++;
                Log.Write($"Retrying '{method.Method.Name}'. Count: {retryCount}.");
                // RetryDelay is in milliseconds and blocks the calling thread.
                Thread.Sleep(RetryDelay);
                // Recursion depth grows by one per retry, bounded by RetryCount.
                return ExecuteRetryable(method, retryCount);
            }
        }
    }
}
