/*
 * Runs the composition services inside a host engine started once for the whole class, and checks
 * how named catalogs from the test assembly's configuration compose parts. Compose starts a
 * composition on a part and waits for it to end. Extension and UnlistedExtension are the parts
 * being filled, and Greeter and Unlisted are the exports they import. The tests cover a successful
 * composition that also imports the host's port and marshalling interface, a failure when an
 * import's export is missing from the catalog, and the configuration errors for missing
 * assemblies, types, directories and sections.
 */
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using Xunit;

// One host server engine hosts the composition services for all the tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Server.Extensibility.Tests
{
    [Export]
    public class Greeter
    {
        /// <summary>
        /// Imported by contract name rather than by type; the test compares the value with the
        /// host's configured port.
        /// </summary>
        [Import("SourceCode.HostServer.Port")]
        public int Port;
    }

    /// <summary>
    /// Exported, but listed in no catalog of the tests.
    /// </summary>
    [Export]
    public class Unlisted
    {
    }

    /// <summary>
    /// Composes only when the catalog supplies Greeter and the host supplies the IServerMarshaling
    /// export.
    /// </summary>
    public class Extension
    {
        [Import]
        public Greeter Greeter;

        [Import(typeof(IServerMarshaling))]
        public IServerMarshaling Server;
    }

    /// <summary>
    /// Cannot be composed from tests.portsCatalog, because Unlisted is missing from it.
    /// </summary>
    public class UnlistedExtension
    {
        [Import]
        public Unlisted Unlisted;
    }

    /// <summary>
    /// The host server engine, started as the host server starts: it hosts the composition
    /// services from the hostedTypes of this test assembly's configuration file.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// Shared by every test of the class through IClassFixture, so it is started once and
        /// disposed after the last test.
        /// </summary>
        public readonly HostServerEngine Engine = new HostServerEngine();

        public HostFixture()
        {
            Engine.StartHostServer();
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }

    public class CompositionServicesTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public CompositionServicesTests(HostFixture host)
        {
            _host = host;
        }

        private static void Compose(object part, string configurationName)
        {
            // Without a started instance the composition waits for one without end.
            Assert.NotNull(CompositionServices.Instance);
            // A failed composition surfaces at EndComposeParts, wrapped in
            // TargetInvocationException, as the second test shows.
            CompositionExtensions.EndComposeParts(part.BeginComposeParts(configurationName, null, null, null));
        }

        [Fact]
        public void HostedServicesComposeAnExtensionFromItsConfiguredCatalogWithTheHostExports()
        {
            // Hosting is checked first, because Compose on an unhosted service would wait without
            // end.
            Assert.Equal(HostedTypeStatus.TypeHosted, _host.Engine.GetHostedTypeStatus(typeof(CompositionServices).FullName));

            var extension = new Extension();
            Compose(extension, "tests.portsCatalog");

            Assert.Equal(_host.Engine.GetConfigurationManagerContext().Port, extension.Greeter.Port);
            Assert.NotNull(extension.Server);
            Assert.Equal(5252u, CompositionServices.K2ServerPort);
        }

        [Fact]
        public void ACatalogHoldsOnlyItsListedTypesAndAFailedCompositionIsThrownAtItsEnd()
        {
            // UnlistedExtension's import cannot be met from this catalog, so the composition
            // fails.
            var error = Assert.Throws<TargetInvocationException>(() => Compose(new UnlistedExtension(), "tests.portsCatalog"));
            Assert.IsAssignableFrom<CompositionException>(error.InnerException);
        }

        [Fact]
        public void CatalogSectionsNameWhatTheyCannotFind()
        {
            CompositionServices services = CompositionServices.Instance;
            string extensions = Path.Combine(_host.Engine.GetAssemblyExecutionPath(), "Extensions");
            // Every named container must fail with a configuration error; the helper returns only
            // the message.
            Func<string, string> error = name => Assert.Throws<ConfigurationErrorsException>(() => services.GetContainer(name, null)).Message;

            // Paths in the messages are resolved under the Extensions folder beside the engine's
            // executing assembly.
            Assert.Equal("The catalog assembly '" + Path.Combine(extensions, "Missing.dll") + "' was not found.", error("tests.missingAssembly"));
            Assert.StartsWith("The catalog type 'SourceCode.Server.Extensibility.Tests.NoSuchPart' could not be found in ", error("tests.missingType"));
            Assert.Equal("The catalog directory '" + Path.Combine(extensions, "Missing") + "' does not exist.", error("tests.missingDirectory"));
            // An entry that points at a missing catalogs section reports the missing section's
            // name, not the name that was asked for.
            Assert.Equal("The catalogs section 'tests.noSuchSection' does not exist.", error("tests.allCatalogs"));
            // A name with no configuration section at all gets the generic configuration message.
            Assert.Equal("The requested configuration section could not be loaded.", error("tests.noSuchConfiguration"));
        }
    }
}
