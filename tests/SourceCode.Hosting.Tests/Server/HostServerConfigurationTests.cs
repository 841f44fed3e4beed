/*
 * Checks the host server's shipped start configuration against the built output, using the start
 * folder that HostServerStartTests locates. It resolves the hosted sync type the exe.config names,
 * enrolls an instance in a started engine and loads the sync provider assemblies from that folder.
 * It lists MEF catalog parts per configuration section inside a child AppDomain that reads the
 * start's configuration file. Finally it creates a broker from the configured service broker path.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Server.Extensibility.Configuration;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.Sync.Interfaces;
using Xunit;

namespace SourceCode.Hosting.Tests.Server
{
    /// <summary>
    /// What the host server's start configuration (its exe.config in the start's folder) joins: the
    /// hosted types it names, the catalogs its servers compose from and the service broker path.
    /// </summary>
    public class HostServerConfigurationTests
    {
        /// <summary>
        /// Computed once for the class from the test's own bin folder.
        /// </summary>
        private static readonly string StartFolder = HostServerStartTests.StartProgramFolder();

        private static XmlDocument StartConfiguration()
        {
            var config = new XmlDocument();
            config.Load(Path.Combine(StartFolder, "SourceCode.Hosting.Server.exe.config"));
            return config;
        }

        [Fact]
        public void TheSyncServiceItHostsIsFoundWhereTheSyncBrokerAsksAndItsProvidersLieBesideIt()
        {
            // The entry's key is the type's full name and its value the assembly name, joined into
            // an assembly-qualified name. throwOnError true makes a missing assembly or type fail
            // at this line.
            var entry = (XmlElement)StartConfiguration().SelectSingleNode("/configuration/hostedTypes/add[@key='SourceCode.Sync.Runtime.SyncService']");
            Type hosted = Type.GetType(entry.GetAttribute("key") + ", " + entry.GetAttribute("value"), true);

            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    var service = (IHostableService)Activator.CreateInstance(hosted);
                    // Enrolling the instance makes marshalling return that same object for the
                    // ISyncService contract.
                    engine.EnrollHostableTypeInstance(service);
                    Assert.Same(service, engine.GetServiceMarshallingContext().GetHostedService(typeof(ISyncService)));
                }
                finally
                {
                    engine.StopHostServer();
                }
            }

            // The sync engine loads its providers by type name from the host's folder.
            foreach (string provider in new[] { "AAD.AadIdentityProvider", "SP.SpoIdentityProvider", "AD.Provider", "Legacy.LegacyProvider" })
            {
                // The assembly name is the prefix plus the provider's first segment. For example,
                // AAD.AadIdentityProvider loads SourceCode.Sync.Providers.AAD.dll and looks for
                // SourceCode.Sync.Providers.AAD.AadIdentityProvider in it.
                string assembly = "SourceCode.Sync.Providers." + provider.Split('.')[0];
                Assert.NotNull(System.Reflection.Assembly.LoadFrom(Path.Combine(StartFolder, assembly + ".dll")).GetType("SourceCode.Sync.Providers." + provider));
            }
        }

        [Fact]
        public void ItsCatalogsHoldTheRuntimeServicesAndMessageDestinationsOfEveryPart()
        {
            string[] runtimeServices = Exports("sourceCode.runtime.primaryCatalog", typeof(SourceCode.Runtime.Services.ITypeService));
            Assert.Contains("SourceCode.Runtime.Services.SmartObjects.RuntimeService", runtimeServices);
            // Exactly eight forms runtime service part types are expected, so adding or removing
            // one changes this count.
            Assert.Equal(8, runtimeServices.Count(name => name.StartsWith("SourceCode.Runtime.Services.Forms.", StringComparison.Ordinal)));
            Assert.Contains("SourceCode.Runtime.Services.SharePoint.SPServerRuntimeService", runtimeServices);

            string[] destinations = Exports("sourceCode.smartActions.primaryCatalog", typeof(SourceCode.MessageBus.IMessageDestination));
            Assert.Contains("SourceCode.MessageBus.MsGraph.Destination.MsGraphMessageDestination", destinations);
            Assert.Contains("SourceCode.MessageBus.Ews.Destination.EwsMessageDestination", destinations);
        }

        /// <summary>
        /// The part types that export the contract from the catalogs of a section, read as the host
        /// reads it: in an application domain whose configuration file is the start's.
        /// </summary>
        private static string[] Exports(string section, Type contract)
        {
            // A separate domain is needed because ConfigurationManager reads only the
            // configuration file of the domain it runs in. Its base directory stays the test's, so
            // the test assemblies still load there.
            AppDomain domain = AppDomain.CreateDomain(section, null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(StartFolder, "SourceCode.Hosting.Server.exe.config"),
            });
            try
            {
                // DoCallBack takes a parameterless delegate, so inputs go in and the result comes
                // back as domain data. Strings and string arrays cross the boundary by value.
                domain.SetData("section", section);
                domain.SetData("contract", contract.FullName);
                domain.DoCallBack(ListExports);
                return (string[])domain.GetData("exports");
            }
            finally
            {
                // Unloading the domain also releases the assemblies that the catalogs loaded into
                // it.
                AppDomain.Unload(domain);
            }
        }

        private static void ListExports()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // Runs inside the child domain, where the section is read from the start's
            // configuration and its catalogs are built relative to the domain's base directory.
            var section = (CatalogsConfigurationSectionBase)ConfigurationManager.GetSection((string)domain.GetData("section"));
            using (var catalog = new AggregateCatalog(section.CreateCatalogs(domain.BaseDirectory)))
            {
                // A part counts when any of its exports has the contract type's full name as
                // contract name. Its type name is taken through the reflection model.
                domain.SetData("exports", catalog.Parts
                    .Where(part => part.ExportDefinitions.Any(export => export.ContractName == (string)domain.GetData("contract")))
                    .Select(part => ReflectionModelServices.GetPartType(part).Value.FullName).ToArray());
            }
        }

        [Fact]
        public void ItsServiceBrokerPathHoldsTheBuiltBrokersForTheSmartObjectsServerToLoad()
        {
            // The broker path is read relative to the start folder.
            string path = ((XmlElement)StartConfiguration().SelectSingleNode("/configuration/sourcecode.smartobjects.runtime")).GetAttribute("servicebrokerpath");
            string brokers = Path.Combine(StartFolder, path);

            // A service type registered with its file and class, as the broker console does.
            object broker = Activator.CreateInstanceFrom(Path.Combine(brokers, "SourceCode.SmartObjects.Services.Sync.dll"), "SourceCode.SmartObjects.Services.Sync.Service").Unwrap();
            Assert.IsAssignableFrom<ServiceAssemblyBase>(broker);
            Assert.True(File.Exists(Path.Combine(brokers, "SourceCode.SmartObjects.Services.Endpoints.Salesforce.dll")));
        }
    }
}
