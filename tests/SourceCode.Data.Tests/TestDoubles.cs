/*
 * RecordingProvider wraps the shared SQL provider, passing every call through while keeping the
 * connection strings and parameters asked of it, so tests can inspect them after a command has
 * failed; every default retry policy it hands out allows no retry. RecordingExceptionFactory is
 * the factory configuration maps a message key to, and it builds its exception from the joined
 * detail fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SourceCode.Data.Sql;
using SourceCode.Net.TransientFaultRecovery;

// Mono's ConfigurationManager.GetSection is not safe to call from parallel tests on first use.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Data.Tests
{
    /// <summary>The SQL provider, recording what the data access layer asks of it, and never retrying.</summary>
    public sealed class RecordingProvider : IDataAccessProvider
    {
        /// <summary>
        /// All real work goes to the shared provider instance; this class only adds the recording.
        /// </summary>
        private readonly IDataAccessProvider _sql = SqlDataAccessProvider.Default;

        /// <summary>
        /// One entry per AcquireConnection call, in call order, holding the connection string the
        /// Dac finally built.
        /// </summary>
        public List<string> ConnectionStrings { get; } = new List<string>();

        /// <summary>
        /// Both CreateDbDataParameter overloads append here, in creation order.
        /// </summary>
        public List<IDbDataParameter> Parameters { get; } = new List<IDbDataParameter>();

        public IDbConnection AcquireConnection(string connectionString)
        {
            ConnectionStrings.Add(connectionString);
            return _sql.AcquireConnection(connectionString);
        }

        public IDbDataParameter CreateDbDataParameter(string name, ReliableDbType type, string subtypeName)
        {
            // The provider's result is recorded, so the list shows the prefixed name and the
            // mapped type.
            var parameter = _sql.CreateDbDataParameter(name, type, subtypeName);
            Parameters.Add(parameter);
            return parameter;
        }

        public IDbDataParameter CreateDbDataParameter(IDbDataParameter parameter)
        {
            // The created parameter, not the argument, is recorded: a SqlParameter named Kind
            // appears as @Kind.
            var created = _sql.CreateDbDataParameter(parameter);
            Parameters.Add(created);
            return created;
        }

        public RetryPolicy CreateDefaultRetryPolicy(RetryPolicyType type)
        {
            // The requested type is ignored: each policy's decision accepts every failure, but its
            // strategy allows zero retries, so the first failure surfaces at once.
            return new SingleRetryPolicy("NoRetry") { Decision = new CatchAllDecision("Never"), Strategy = new FixedIntervalStrategy("None") { RetryCount = 0 } };
        }

        public void CompleteCommand(IDbCommand command) => _sql.CompleteCommand(command);

        public void CopyRows(IDbConnection connection, IDbTransaction transaction, RowCopyInfo options) => _sql.CopyRows(connection, transaction, options);

        public object CoerceToDbValue(object value, Type typeHint, out ReliableDbType type, out string subtype) => _sql.CoerceToDbValue(value, typeHint, out type, out subtype);

        public T CoerceFromDbValue<T>(object value) => _sql.CoerceFromDbValue<T>(value);

        public bool TryTransformException(DbException exception, out Exception result) => _sql.TryTransformException(exception, out result);

        /// <summary>
        /// The wrapped provider is the shared Default instance, so nothing is disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Registered in App.config for the ORDER_LOCKED message key.</summary>
    public sealed class RecordingExceptionFactory : IDataExceptionFactory
    {
        public Exception CreateException(Exception innerException, IEnumerable<string> detail)
        {
            // The fields, key first, are joined with |; an empty field leaves adjacent or trailing
            // separators, as in ORDER_LOCKED|42|a,"b"|.
            return new InvalidOperationException(string.Join("|", detail), innerException);
        }
    }
}
