// Stand-in for the Enterprise Library transient fault handling block (not served here): see the project file.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Gives the wait before each retry, or refuses one once the count is spent.
    /// </summary>
    public abstract class RetryStrategy
    {
        protected RetryStrategy(string name, bool firstFastRetry)
        {
            Name = name;
            FastFirstRetry = firstFastRetry;
        }

        public string Name { get; }

        public bool FastFirstRetry { get; }

        /// <summary>
        /// Returns false when no retry is left after retryCount failures.
        /// </summary>
        public abstract bool ShouldRetry(int retryCount, out TimeSpan delay);
    }
}
