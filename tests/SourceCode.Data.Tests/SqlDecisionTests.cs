/*
 * Tests the SQL retry decisions and exception transformation with real SqlException instances,
 * built by reflection around a chosen error number and message. The transient decision classifies
 * error numbers and timeouts and annotates throttling errors; the transaction decision recognizes
 * deadlocks and can decline them inside an ambient transaction; the network decision picks out
 * failures to find the host; and the provider maps raised messages to configured exceptions.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using SourceCode.Data.Sql;
using Xunit;

namespace SourceCode.Data.Tests
{
    public class SqlDecisionTests
    {
        /// <summary>
        /// Matches the internal instance members of SqlClient's types: the SqlError constructor and
        /// SqlErrorCollection.Add.
        /// </summary>
        private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>SqlException has no public constructor; this builds one the way SqlClient does.</summary>
        private static SqlException SqlError(int number, string message = "error")
        {
            var error = (SqlError)Activator.CreateInstance(typeof(SqlError), Internal, null, new object[] { number, (byte)0, (byte)16, "server", message, "proc", 1, null }, null);
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", Internal).Invoke(errors, new object[] { error });
            // The internal static factory is chosen by its exact parameter types, a
            // SqlErrorCollection and a string.
            var create = typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(SqlErrorCollection), typeof(string) }, null);
            return (SqlException)create.Invoke(null, new object[] { errors, "11.0.0" });
        }

        [Fact]
        public void TransientDecision_RetriesKnownTransientErrorsAndTimeouts()
        {
            var decision = new SqlDatabaseTransientDecision("transient");
            Assert.True(decision.IsTransientFailure(SqlError(40613)));
            // The decision looks at the inner exception, so a SqlException wrapped in another
            // exception is still judged by its error number.
            Assert.True(decision.IsTransientFailure(new InvalidOperationException("wrapped", SqlError(10054))));
            Assert.True(decision.IsTransientFailure(new TimeoutException()));
            // Error 547 is not treated as transient, and null is not a failure at all.
            Assert.False(decision.IsTransientFailure(SqlError(547)));
            Assert.False(decision.IsTransientFailure(null));
        }

        [Fact]
        public void TransientDecision_RecordsTheThrottlingConditionOfError40501()
        {
            // Mode 2 (reject all writes), physical database space soft-throttled, CPU hard-throttled.
            var throttled = SqlError(40501, "The service is currently busy. Retry the request after 10 seconds. Code: " + (2 | 1 << 8 | 2 << 16));
            Assert.True(new SqlDatabaseTransientDecision("transient").IsTransientFailure(throttled));

            // The reading is left in the exception's Data dictionary as a side effect of the
            // IsTransientFailure call above.
            Assert.Equal("RejectAllWrites", throttled.Data["ThrottlingMode"]);
            var condition = (ThrottlingCondition)throttled.Data["ThrottlingCondition"];
            // The arrays are compared element by element, so the order, physical database space
            // before CPU, is part of the check.
            Assert.Equal(new[] { new ThrottleResource(ThrottledResourceType.PhysicalDatabaseSpace, ThrottlingType.Soft), new ThrottleResource(ThrottledResourceType.Cpu, ThrottlingType.Hard) }, condition.ThrottledResources.ToArray());
        }

        [Fact]
        public void TransactionDecision_RetriesDeadlocksOnlyOutsideTransactionsWhenAsked()
        {
            var decision = new SqlDatabaseTransactionDecision("deadlock") { DisableInTransaction = true };
            Assert.True(decision.IsTransientFailure(SqlError(1205)));
            // Error 50000 is the number for a custom raised error; a message naming error 1205
            // still counts as a deadlock.
            Assert.True(decision.IsTransientFailure(SqlError(50000, "Transaction failed with error 1205.")));
            // This decision ignores 40613, which the transient decision handles.
            Assert.False(decision.IsTransientFailure(SqlError(40613)));

            using (var dac = new Dac(new RecordingProvider(), "Main"))
            {
                // A Required scope creates an ambient transaction, so with DisableInTransaction
                // the deadlock is not retried; Suppress removes the ambient transaction and the
                // same error is retried.
                dac.ExecuteInTransaction(AmbientTransactionOption.Required, t => Assert.False(decision.IsTransientFailure(SqlError(1205))));
                dac.ExecuteInTransaction(AmbientTransactionOption.Suppress, t => Assert.True(decision.IsTransientFailure(SqlError(1205))));
            }
        }

        [Fact]
        public void NetworkConnectivityDecision_FailsOverOnlyWhenTheHostIsNotFound()
        {
            var decision = new SqlNetworkConnectivityDecision("failover");
            Assert.True(decision.IsTransientFailure(SqlError(11001)));
            Assert.False(decision.IsTransientFailure(SqlError(1205)));
        }

        [Fact]
        public void TryTransformException_MapsRaisedMessagesThroughTheConfiguredFactories()
        {
            Exception result;
            // The first CSV field ORDER_LOCKED selects the factory registered in configuration,
            // and that factory joins the fields with |.
            Assert.True(SqlDataAccessProvider.Default.TryTransformException(SqlError(50000, "ORDER_LOCKED,17"), out result));
            Assert.Equal("ORDER_LOCKED|17", result.Message);

            // An unknown key finds no factory, and error 2627 is not transformed even with a known
            // key, since only error 50000 messages are read.
            Assert.False(SqlDataAccessProvider.Default.TryTransformException(SqlError(50000, "UNKNOWN,17"), out result));
            Assert.False(SqlDataAccessProvider.Default.TryTransformException(SqlError(2627, "ORDER_LOCKED,17"), out result));
        }
    }
}
