/*
 * Retry decision that treats a failure as transient only when a SqlException numbered 1205, or
 * with "error 1205" in its message, appears anywhere in the InnerException chain. When
 * DisableInTransaction is set and the current TransactionFrame is transactional, it reports every
 * failure as not transient. The flag is read from configuration once and then cached.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using SourceCode.Net.TransientFaultRecovery;

namespace SourceCode.Data.Sql
{
    public class SqlDatabaseTransactionDecision : RetryDecision
    {
        private bool? _disableInTransaction;

        [ConfigurationProperty("disableInTransaction", IsRequired = false, DefaultValue = false)]
        public bool DisableInTransaction
        {
            // Reads the configuration value once, treating a missing value as false, and caches
            // it; the setter updates the cache and the configuration together.
            get => _disableInTransaction ?? (_disableInTransaction = ((bool?)base["disableInTransaction"]) ?? false).Value;
            set
            {
                _disableInTransaction = value;
                base["disableInTransaction"] = value;
            }
        }

        public SqlDatabaseTransactionDecision()
        {
        }

        public SqlDatabaseTransactionDecision(string name) : base(name)
        {
        }

        #region IErrorDetectionStrategy<Exception> overrides
        public override bool IsTransientFailure(Exception ex)
        {
            // Runs at most once, like an if, and is checked before any exception is examined.
            while (DisableInTransaction && TransactionFrame.Current != null && TransactionFrame.Current.IsTransactional)
            {
                return false; // Transactions are disabled - do not support transient errors.
            }

            // Each step moves to the inner exception, so a SqlException wrapped by another
            // exception is still found.
            while (ex is not null)
            {
                if (ex is SqlException sqlex)
                {
                    switch (sqlex.Number)
                    {
                        case 1205: // Deadlock Retry(Any Transaction, No rollback)
                            return true;
                    }

                    // In lieu of specific error number, find in string
                    if (sqlex.Message.IndexOf("error 1205", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }

                ex = ex.InnerException;
            }

            return false;
        }
        #endregion
    }
}
