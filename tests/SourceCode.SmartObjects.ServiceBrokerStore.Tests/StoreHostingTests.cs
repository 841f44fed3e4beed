using System;
using System.Data.Common;
using SourceCode.Hosting.Server.Runtime;
using Xunit;

// Host engines share their log file: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tests
{
    /// <summary>
    /// The broker store as the host server has it: enrolled by type name from the hostedTypes of
    /// the configuration, then created and given the host's contexts as the host's type loader
    /// does. Its database is named on this machine, where no SQL Server listens.
    /// </summary>
    public class StoreHostingTests
    {
        [Fact]
        public void TheHostLoadsTheStoreFromItsConfigurationAndTheStoreRunsUpToItsDatabase()
        {
            var engine = new HostServerEngine();
            engine.StartHostServer();
            try
            {
                Type type = engine.GetHostedType(typeof(Store).FullName);
                Assert.Equal(typeof(Store), type);

                var store = (Store)Activator.CreateInstance(type);
                store.Init(engine.GetServiceMarshallingContext(), engine.GetServerMarshallingContext());

                // The settings come from the SmartObjects runtime section.
                Assert.Equal("SmartBrokerDB", store.DacSettings.ConnectionStringName);
                Assert.Equal(45, store.DacSettings.CommandTimeout);

                Assert.ThrowsAny<DbException>(() => store.CheckSmartObjectExists(Guid.NewGuid()));
            }
            finally
            {
                engine.StopHostServer();
                engine.Dispose();
            }
        }
    }
}
