/*
 * Holds the retry count, retry interval and timeout for SQL connections, with 5, 10 and 30 as the
 * built-in values. Instances cannot change after construction, and the shared Default instance
 * keeps the built-in values.
 */
using System;

namespace SourceCode.Identity.Storage.Sql.SqlClient
{
    public sealed class SqlConnectionRetryOptions
    {
        public byte ConnectRetryCount { get; } = 5;

        public byte ConnectRetryInterval { get; } = 10;

        public ushort ConnectTimeout { get; } = 30;

        public SqlConnectionRetryOptions(byte retryCount, byte intervalSeconds, ushort timeoutSeconds)
        {
            // Only the interval is range-checked. For example, (3, 0, 15) throws for
            // intervalSeconds, while any retryCount or timeoutSeconds is accepted.
            if (intervalSeconds < 1 || intervalSeconds > 60)
            {
                throw new ArgumentOutOfRangeException(nameof(intervalSeconds));
            }

            ConnectRetryCount = retryCount;
            ConnectRetryInterval = intervalSeconds;
            ConnectTimeout = timeoutSeconds;
        }

        public SqlConnectionRetryOptions() { }

        public static SqlConnectionRetryOptions Default { get; } = new SqlConnectionRetryOptions();
    }
}
