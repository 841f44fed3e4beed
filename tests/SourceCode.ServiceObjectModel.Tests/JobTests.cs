/*
 * Runs the programs' real start paths on a machine with no configuration database. Each test
 * checks that its program gets as far as the first database or backend call and fails there in the
 * expected way. The constructor prepares the shared test settings before every test. The tests
 * cover the server service start, a connection string read from the registry, the component
 * repository reached over a gtcp remoting channel, the updater run as a separate silent process,
 * and connector calls that fail before any backend is reached.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels.GenuineTcp;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    /// <summary>
    /// The programs' own start paths; each runs up to the configuration database, which these machines lack.
    /// </summary>
    [Collection("ServiceObjectModel")]
    public class JobTests
    {
        public JobTests()
        {
            TestSettings.Ensure();
        }

        [Fact]
        public void ServerServiceStartStopsAtTheConfigurationDatabase()
        {
            Type serviceType = typeof(SourceCode.ServiceObjectModel.Server.Runtime.Service.ServiceObjectModelServerService);
            object service = Activator.CreateInstance(serviceType);
            // OnStart is non-public, so it is invoked by reflection, and its exception therefore
            // arrives wrapped in TargetInvocationException.
            MethodInfo onStart = serviceType.GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic);

            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => onStart.Invoke(service, new object[] { new string[0] }));
            // IsType requires exactly SqlException, not a subclass.
            Assert.IsType<SqlException>(ex.InnerException);
        }

        [Fact]
        public void PlainHostServerConnectionStringWithTheHostKeyIsReturnedAsStored()
        {
            // Marked as not encrypted, so reading it must return the stored text unchanged.
            const string plain = "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=erp01;Port=5555";
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Core.Configuration.Registry.SoftwareKey() + @"SourceCode\connect\configuration", true))
            {
                key.SetValue("HostServerConnectionString", plain);

                Assert.Equal(plain, Core.Configuration.Registry.GetHostServerConnectionString());
                // The value written back encrypted goes to the hive's folder now, before the run removes it.
                key.Flush();
            }
        }

        /// <summary>
        /// The console reaches the server's component repository over the gtcp channel the server publishes it on,
        /// as RemoteHostService does; the repository answers, and its first database read fails on the server.
        /// </summary>
        [Fact]
        public void ConsoleReachesTheServerRepositoryOverGtcp()
        {
            // A free port keeps this channel from clashing with other listeners.
            int port = TestSettings.FreePort();
            IDictionary properties = new Hashtable();
            properties["port"] = port;
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            // Full filter level lets remoting deserialize object references and other types that
            // the Low default rejects.
            serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
            GenuineTcpChannel channel = new GenuineTcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
            ChannelServices.RegisterChannel(channel, false);
            ServiceObjectModelComponentRepository published = new ServiceObjectModelComponentRepository(true);
            // Published under the repository's own identifier, the one GetCoordinatorInstance
            // connects to.
            ObjRef objRef = RemotingServices.Marshal(published, ServiceObjectModelComponentRepository.INETCRIDENTIFIER);
            try
            {
                ServiceObjectModelComponentRepository repository = ServiceObjectModelComponentRepository.GetCoordinatorInstance("localhost", port, null);

                Assert.True(RemotingServices.IsTransparentProxy(repository));
                // A live proxy and a true IsAlive show that the call crossed the channel and was
                // answered without the database.
                Assert.True(repository.IsAlive());
                // ThrowsAny accepts SqlException or any subclass of it once the exception has
                // crossed the channel.
                Assert.ThrowsAny<SqlException>(() => repository.GetComponentRepository(false, null, RepositoryLoadTypes.LoadApplication));
            }
            finally
            {
                // Run in finally so that neither the published object nor the port outlives a
                // failed test.
                RemotingServices.Disconnect(published);
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// The updater is a Windows Forms program: it runs as its own process under Xvfb, silent, with the settings
        /// of this test run.
        /// </summary>
        [Fact]
        public void UpdaterInSilentModeEndsWithExitCodeOneAtTheDatabase()
        {
            string updater = Type.GetType("ServiceObjectModelUpdater.Program, SourceCode.ServiceObjectModel.Updater").Assembly.Location;
            // The Windows Forms program needs a display, so it runs under mono inside xvfb-run,
            // whose -a option picks a free display number.
            ProcessStartInfo start = new ProcessStartInfo("xvfb-run", "-a mono \"" + updater + "\" /silent");
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading standard error asynchronously before waiting keeps the child from
                // blocking on a full error pipe.
                System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                // Waits at most 120000 ms, two minutes, and kills a process that has not exited so
                // that it does not outlive the test.
                bool exited = process.WaitForExit(120000);
                if (!exited)
                    process.Kill();
                Assert.True(exited);
                // The updater must end with exit code 1 and report a SqlException on its standard
                // error.
                Assert.Equal(1, process.ExitCode);
                Assert.Contains("SqlException", errors.Result);
            }
        }

        [Fact]
        public void ErpConnectorRunsUpToTheSapConnection()
        {
            ERP.Connect.CommunicationInterface connector = new ERP.Connect.CommunicationInterface();
            // Starts from the connector's own defined parameters and then adds a destination name.
            ProxyParameterList settings = connector.GetDefinedConnectionParameters();
            settings.Add(new DestinationProxyparam("DESTINATIONNAME", "string", "ERP"));
            settings[ERP.Connect.CommunicationInterface.CONNECTIONSTRING].Value = "ASHOST=127.0.0.1 SYSNR=00 CLIENT=800 USER=u PASSWD=p";
            BackendConnectionInformation connection = new BackendConnectionInformation();
            connection.SetRemotingConnection(settings, new SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection(), null, "Orders");
            ParamStructureCollection exports = new ParamStructureCollection();

            // Record.Exception captures whatever the call throws instead of failing the test;
            // exports is passed by ref and not checked.
            Exception ex = Record.Exception(() => connector.GetServiceObjectModelServerInstance().CallFunction(connection, "BAPI_USER_GET_DETAIL", new ParamStructureCollection(), ref exports));

            Assert.NotNull(ex);
            // The message shows the call failed while reaching the backend system, not while
            // reading the settings.
            Assert.Contains("No SAP system can be reached", ex.Message);
        }

        [Fact]
        public void ErpCommitThatNeverReachesSapFails()
        {
            ERP.Connect.CommunicationInterface connector = new ERP.Connect.CommunicationInterface();
            ProxyParameterList settings = connector.GetDefinedConnectionParameters();
            settings.Add(new DestinationProxyparam("DESTINATIONNAME", "string", "ERP"));
            settings[ERP.Connect.CommunicationInterface.CONNECTIONSTRING].Value = "ASHOST=127.0.0.1 SYSNR=00 CLIENT=800 USER=u PASSWD=p";
            BackendConnectionInformation connection = new BackendConnectionInformation();
            connection.SetRemotingConnection(settings, new SourceCode.ServiceObjectModel.Server.Repository.Information.RemotingConnection(), null, "Orders");

            // A commit with no earlier call still needs the backend system, so it fails with the
            // same message.
            Exception ex = Record.Exception(() => connector.GetServiceObjectModelServerInstance().CommitWork(connection));

            Assert.NotNull(ex);
            Assert.Contains("No SAP system can be reached", ex.Message);
        }
    }
}
