// Stand-in for the Enterprise Library transient fault handling block (not served here): see the project file.
using System;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Waits about delta times 2^n - 1 more than the minimum before retry n, within the maximum.
    /// </summary>
    public class ExponentialBackoff : RetryStrategy
    {
        private readonly int _retryCount;
        private readonly TimeSpan _minBackoff;
        private readonly TimeSpan _maxBackoff;
        private readonly TimeSpan _deltaBackoff;
        private readonly Random _random = new Random();

        public ExponentialBackoff(string name, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff, bool firstFastRetry)
            : base(name, firstFastRetry)
        {
            if (retryCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            }

            if (minBackoff > maxBackoff)
            {
                throw new ArgumentOutOfRangeException(nameof(minBackoff));
            }

            _retryCount = retryCount;
            _minBackoff = minBackoff;
            _maxBackoff = maxBackoff;
            _deltaBackoff = deltaBackoff;
        }

        public override bool ShouldRetry(int retryCount, out TimeSpan delay)
        {
            if (retryCount >= _retryCount)
            {
                delay = TimeSpan.Zero;
                return false;
            }

            double delta = (Math.Pow(2.0, retryCount) - 1.0) * _deltaBackoff.TotalMilliseconds * (0.8 + _random.NextDouble() * 0.4);
            delay = TimeSpan.FromMilliseconds(Math.Min(_minBackoff.TotalMilliseconds + delta, _maxBackoff.TotalMilliseconds));
            return true;
        }
    }
}
