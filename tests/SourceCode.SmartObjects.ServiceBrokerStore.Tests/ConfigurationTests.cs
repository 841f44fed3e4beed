/*
 * Reads the SmartObjects runtime section from the test configuration and checks the errors for
 * names that are missing. The expected logging values come from that configuration: the incoming
 * package log is set, and the outgoing one is not.
 */
using System;
using SourceCode.SmartObjects.Configuration;
using Xunit;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tests
{
    /// <summary>
    /// The SmartObjects runtime configuration as the runtime reads it from the test configuration.
    /// </summary>
    public class ConfigurationTests
    {
        [Fact]
        public void TheRuntimeSectionLeavesUnsetLoggingOffAndWhatIsMissingIsNamed()
        {
            var logging = ConfigurationManager.SmartObjectsRuntimeConfiguration.Logging;
            // The incoming package logging has Log "yes" and Path "in.log", as the test
            // configuration sets them.
            Assert.Equal(new[] { "yes", "in.log" }, new[] { logging.BrokerPackageIn.Log, logging.BrokerPackageIn.Path });
            // The outgoing settings are left unset and read as "no".
            Assert.Equal(new[] { "no", "no" }, new[] { logging.BrokerPackageOut.Log, logging.BrokerPackageOut.Overwrite });

            Assert.Equal("Failed to find connection string Nowhere.", Assert.Throws<Exception>(() => ConfigurationManager.GetConnectionString("Nowhere")).Message);
            Assert.Equal("Failed to find configuration section nowhere.", Assert.Throws<Exception>(() => ConfigurationManager.GetSection("nowhere")).Message);
            // A name made only of whitespace is rejected with ArgumentNullException before any
            // lookup.
            Assert.Throws<ArgumentNullException>(() => ConfigurationManager.RefreshSection(" "));
        }
    }
}
