// Stand-in for the Enterprise Library transient fault handling block (not served here): see the project file.
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling
{
    /// <summary>
    /// Takes timeouts and the SQL errors of a busy, throttled or failing-over database as transient.
    /// </summary>
    public sealed class SqlDatabaseTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        private static readonly int[] TransientNumbers = { 20, 64, 233, 10053, 10054, 10060, 10928, 10929, 40143, 40197, 40501, 40540, 40613 };

        public bool IsTransient(Exception ex)
        {
            if (ex is TimeoutException)
            {
                return true;
            }

            return ex is SqlException sqlException
                && sqlException.Errors.Cast<SqlError>().Any(e => TransientNumbers.Contains(e.Number));
        }
    }
}
