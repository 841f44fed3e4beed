using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    /// <summary>
    /// The server's settings as its installer leaves them in the registry (HKLM, connect\configuration): a client
    /// catalogue folder, the default server 127.0.0.1 and a configuration database on a closed local port. Mono keeps
    /// the machine hive in a folder of the test run, so no machine setting is touched.
    /// </summary>
    public static class TestSettings
    {
        private static readonly object _lock = new object();
        private static bool _done;

        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "som-tests-" + Guid.NewGuid().ToString("N"));

        public const string SqlConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=K2Connect;Integrated Security=false;User ID=k2;Password=k2;Connect Timeout=2";

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_done)
                    return;
                Directory.CreateDirectory(Folder);
                AppDomain.CurrentDomain.DomainUnload += delegate { try { Directory.Delete(Folder, true); } catch (IOException) { } };
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Core.Configuration.Registry.SoftwareKey() + @"SourceCode\connect\configuration"))
                {
                    key.SetValue("XmlConfiguration", Folder);
                    key.SetValue("Coordinator", "127.0.0.1");
                    Core.Configuration.Registry.SetSqlConnectionString(SqlConnectionString);
                    // Written to the hive's folder now, for the programs this run starts.
                    key.Flush();
                }
                _done = true;
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("ServiceObjectModel", DisableParallelization = true)]
    public class ServiceObjectModelCollection
    {
    }
}
