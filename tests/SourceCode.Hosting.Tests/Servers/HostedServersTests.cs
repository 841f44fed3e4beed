/*
 * Hosts the license management server and a form-counting test server in a running
 * HostServerEngine, then calls license management only through the engine's server broker. Each
 * test starts the engine, hosts what it needs with Host, and stops the engine in a finally block,
 * so a failed assertion still stops it before disposal. The counting server's static Count is the
 * only input the first test changes between broker calls, and license management reads it from the
 * instance the type loader created.
 */
using System;
using System.Reflection;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;
using Xunit;

namespace SourceCode.Hosting.Tests.Servers
{
    /// <summary>
    /// A hosted server that counts licensed forms, for the license management server to find.
    /// </summary>
    public class FormCountingServer : IHostableServer, IProvideObjectCount
    {
        /// <summary>
        /// Static because the host creates its own instance from the type name, so the tests can
        /// only reach it through the type; GetUserObjectCount returns it unchecked, so -1 reaches
        /// license management as it is.
        /// </summary>
        public static int Count;

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling) { }
        public void Unload() { }
        public void RegisterRSAKeyPair(string xmlKeyPair, int keySize) { }
        public void RegisterSession(string sessionCookie) { }
        public bool RequiresAuthenticaton() { return true; }
        public int GetUserObjectCount() { return Count; }
        /// <summary>
        /// Form puts this server's count in the Forms total and leaves the other totals at 0.
        /// </summary>
        public LicensedObjectType ObjectType { get { return LicensedObjectType.Form; } }
    }

    /// <summary>
    /// The license management server as the host joins it: enrolled by type name, created and
    /// given the host's managers by its type loader, and called through its server broker; the
    /// security management server is licensed by product, so no test hosts it. There is no host
    /// server database, so what needs it fails at that call. Runs in the collection of
    /// HostServerRulesTests, one engine at a time: engines share their log file.
    /// </summary>
    [Collection("Test collection for SourceCode.Hosting.Tests.Server.HostServerRulesTests")]
    public class HostedServersTests
    {
        private const string LicenseManagement = "SourceCode.Hosting.Servers.LicenseManagement";
        private const string SecurityManagement = "SourceCode.Hosting.Servers.SecurityManagement";

        /// <summary>
        /// Enrolls the type, then has a type loader create and initialise it against
        /// IHostableServerBase; the assertion stops the test at once if the type is not hosted, so
        /// no broker call runs against a missing server.
        /// </summary>
        private static void Host(HostServerEngine engine, Type type)
        {
            engine.EnrollHostableType(type);
            new HostTypeLoader(engine).InitAndEnrollHostableType(type.FullName, typeof(IHostableServerBase).FullName);
            Assert.Equal(HostedTypeStatus.TypeHosted, engine.GetHostedTypeStatus(type.FullName));
        }

        private static Type Server(string typeName)
        {
            // The assembly-qualified name repeats the type name as the assembly name, so the type
            // must sit in an assembly of exactly that name; throwOnError makes a missing one fail
            // here rather than return null.
            return Type.GetType(typeName + ", " + typeName, true);
        }

        [Fact]
        public void LicenseManagementGivesTheServerKeyAndCountsTheLicensedObjectsOfHostedServers()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    Host(engine, Server(LicenseManagement));
                    Host(engine, typeof(FormCountingServer));
                    IServerMarshaling broker = engine.GetServerMarshallingContext();

                    Assert.Equal(engine.GetLicenseManagerContext().GetServerKey(), broker.SingletonMarshal(LicenseManagement, "GetServerKey", null));

                    FormCountingServer.Count = 3;
                    // With Count at 3 and one form-counting server hosted, the totals are Forms 3,
                    // Workflows 0 and SmartObjects 0, and the user total is the same 3.
                    var objects = (LicensedObjects)broker.SingletonMarshal(LicenseManagement, "GetObjectCountForLicenses", null);
                    Assert.Equal(new[] { 3, 0, 0 }, new[] { objects.Forms, objects.Workflows, objects.SmartObjects });
                    Assert.Equal(3, broker.SingletonMarshal(LicenseManagement, "GetUserObjectCountForLicenses", null));

                    // A negative count is not added in: -1 makes the whole call throw instead of
                    // returning a total.
                    FormCountingServer.Count = -1;
                    var error = Assert.Throws<InvalidOperationException>(() => broker.SingletonMarshal(LicenseManagement, "GetUserObjectCountForLicenses", null));
                    Assert.Equal("A hosted server reported a licensed object count less than 0.", error.Message);
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }

        [Fact]
        public void LicenseManagementRefusesUnknownKeyItemsAndReloadsLicencesFromTheDatabase()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    Host(engine, Server(LicenseManagement));
                    IServerMarshaling broker = engine.GetServerMarshallingContext();

                    // The item name is checked against the known license key items before anything
                    // else, so a name with a bracket and a comment marker is refused and quoted
                    // back in the message.
                    var error = Assert.Throws<ArgumentException>(() => broker.SingletonMarshal(LicenseManagement, "SetLicenseKeyItem", new object[] { "id", "LicenseKey] = 1 --", "x" }));
                    Assert.Equal("'LicenseKey] = 1 --' is not a license key item.", error.Message);

                    // Reloading needs the host server database; with none, the call fails with a
                    // plain Exception carrying this message.
                    var reload = Assert.Throws<Exception>(() => broker.SingletonMarshal(LicenseManagement, "RefreshLicenses", new object[] { false }));
                    Assert.Equal("HostServer DB not connected..", reload.Message);

                    // The session is only started, never authenticated, so a session call for the
                    // server key is refused with AuthenticationRequired.
                    string cookie = engine.GetSessionManagerContext().StartSession("127.0.0.1");
                    var refused = Assert.Throws<AuthenticationException>(() => broker.SessionMarshal(LicenseManagement, "GetServerKey", null, cookie));
                    Assert.Equal(AuthExceptionCode.AuthenticationRequired, refused.ExceptionCode);
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }

        [Fact]
        public void WithoutALicenceOnlyTheLicenceAdministrationIsLicensed()
        {
            using (var engine = new HostServerEngine())
            {
                engine.StartHostServer();
                try
                {
                    // There is no host server database, so no licence loads.
                    var licences = new HostLicenseManager(engine);
                    // Init throws without the database, yet the manager still answers licence
                    // checks afterwards: license management counts as licensed with no licence
                    // loaded, security management does not.
                    Assert.Equal("HostServer DB not connected..", Assert.Throws<Exception>(() => licences.Init(null)).Message);

                    Assert.True(licences.IsComponentLicensed(LicenseManagement));
                    Assert.False(licences.IsComponentLicensed(SecurityManagement));
                }
                finally
                {
                    engine.StopHostServer();
                }
            }
        }
    }
}
