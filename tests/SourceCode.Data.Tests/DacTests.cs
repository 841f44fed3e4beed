/*
 * Tests the Dac data access class against the test configuration: connection strings and retry
 * policies are looked up by name, arguments after a procedure name are read as flat name/value
 * pairs and turned into provider parameters, and a nested ambient transaction left uncommitted
 * aborts the outer one. No database server answers in these tests, so each command test expects a
 * DbException and then inspects what RecordingProvider captured before the failure. The tests rely
 * on configuration entries named Main, Empty and Tuned, and on Nowhere having no entry.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using SourceCode.Data.Sql;
using SourceCode.Net.TransientFaultRecovery;
using Xunit;

namespace SourceCode.Data.Tests
{
    public class DacTests
    {
        [Fact]
        public void ConnectionStringName_IsResolvedFromConfiguration_WithProviderDefaults()
        {
            // With no provider argument the shared SqlDataAccessProvider.Default is used, and with
            // no configured policy the command timeout stays at the class default.
            using (var dac = new Dac("Main"))
            {
                Assert.Contains("Initial Catalog=K2", dac.ConnectionString);
                Assert.Same(SqlDataAccessProvider.Default, dac.DataAccessProvider);
                Assert.Equal(Dac.DefaultCommandTimeoutSeconds, dac.CommandTimeout);
            }
        }

        [Fact]
        public void ConnectionStringName_MissingOrEmpty_IsAConfigurationError()
        {
            // A name with no entry and a name whose entry is empty fail with different messages,
            // and each message names the connection string.
            var missing = Assert.Throws<ConfigurationErrorsException>(() => new Dac("Nowhere"));
            Assert.Contains("Connection string for Nowhere not found.", missing.Message);
            var empty = Assert.Throws<ConfigurationErrorsException>(() => new Dac("Empty"));
            Assert.Contains("Connection string for Empty is empty.", empty.Message);
        }

        [Fact]
        public void PolicyConfiguredForConnectionString_SetsRetryPoliciesAndTimeout()
        {
            // Tuned has a configured policy that names RetryTwice for both command retry and
            // connection failover and sets the 30-second timeout; Main falls back to the
            // provider's default policies.
            var settings = new DacSettings("Tuned");
            using (var dac = settings.Create())
            {
                Assert.Equal(30, dac.CommandTimeout);
                Assert.Equal("RetryTwice", settings.CommandRetryPolicy.Name);
                Assert.Equal("RetryTwice", settings.ConnectionFailoverPolicy.Name);
            }

            var defaults = new DacSettings("Main");
            using (defaults.Create())
            {
                Assert.Equal("DefaultSqlConnectionPolicy", defaults.ConnectionRetryPolicy.Name);
                Assert.Equal("DefaultSqlCommandPolicy", defaults.CommandRetryPolicy.Name);
                Assert.IsType<MultipleRetryPolicy>(defaults.CommandRetryPolicy);
            }
        }

        [Fact]
        public void ExecuteNonQuery_BuildsProviderParameters_ThenStopsAtTheMissingServer()
        {
            var provider = new RecordingProvider();
            // A by-reference value becomes an output parameter, as the third recorded parameter
            // shows.
            var total = DbRefValue.Create<int>();
            using (var dac = new Dac(provider, "Main"))
            {
                // The pairs are Id=5, Note=null and Total=total; the ready SqlParameter needs no
                // name before it and goes to the provider overload that takes an existing
                // parameter.
                Assert.ThrowsAny<DbException>(() => dac.ExecuteNonQuery("[Orders].[Save]", "Id", 5, "Note", null, "Total", total, new SqlParameter("Kind", "A")));
            }

            // The parameters are built before the connection fails, so they are recorded although
            // the call threw: names gain an @ prefix, an int maps to SqlDbType.Int and null
            // becomes DBNull.Value.
            Assert.Equal(new[] { "@Id", "@Note", "@Total", "@Kind" }, provider.Parameters.Select(p => p.ParameterName));
            Assert.Equal(SqlDbType.Int, ((SqlParameter)provider.Parameters[0]).SqlDbType);
            Assert.Equal(DBNull.Value, provider.Parameters[1].Value);
            Assert.Equal(ParameterDirection.Output, provider.Parameters[2].Direction);
            // Exactly one connection was asked for, because RecordingProvider's default policies
            // allow no retries.
            Assert.Single(provider.ConnectionStrings);
        }

        [Fact]
        public void Parameters_MustComeAsNameValuePairs()
        {
            using (var dac = new Dac(new RecordingProvider(), "Main"))
            {
                // A value in a name position (5 before "Id") throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => dac.ExecuteNonQuery("[Orders].[Save]", 5, "Id"));
                // Three arguments leave the name Note without a value, which throws
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => dac.ExecuteNonQuery("[Orders].[Save]", "Id", 5, "Note"));
            }
        }

        [Fact]
        public void UseThreadUserForConnection_DropsTheConfiguredLogin()
        {
            var provider = new RecordingProvider();
            // The setting makes the Dac rewrite the configured connection string before acquiring
            // the connection, which is what the recorded string shows.
            using (var dac = new DacSettings(provider, "Main") { UseThreadUserForConnection = true }.Create())
            {
                Assert.ThrowsAny<DbException>(() => dac.ExecuteScalar<int>("[Orders].[Count]"));
            }

            // The recorded string is parsed back so each of its settings can be checked on its
            // own.
            var built = new SqlConnectionStringBuilder(provider.ConnectionStrings.Single());
            Assert.True(built.IntegratedSecurity);
            Assert.Equal("", built.UserID);
            Assert.Equal("", built.Password);
        }

        [Fact]
        public void NestedRequiredTransaction_LeftUncommitted_AbortsTheOuterCommit()
        {
            using (var dac = new Dac(new RecordingProvider(), "Main"))
            {
                // The inner Required scope ends without Commit; the outer Commit then throws
                // TransactionAbortedException instead of committing.
                var aborted = Assert.Throws<TransactionAbortedException>(() => dac.ExecuteInTransaction(AmbientTransactionOption.Required, outer =>
                {
                    dac.ExecuteInTransaction(AmbientTransactionOption.Required, inner => { });
                    outer.Commit();
                }));
                Assert.Equal("A nested transaction attempted to abort the parent transaction.", aborted.Message);

                // The frames were closed, so a new outer transaction commits.
                dac.ExecuteInTransaction(AmbientTransactionOption.Required, outer => outer.Commit());
            }
        }
    }
}
