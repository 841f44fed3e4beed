/*
 * Runs the shipped start program as a child process against a temporary copy of its folder, with
 * both port settings rewritten to free ports. This keeps runs apart from a real server and from
 * each other. Run starts the copy (through mono when the test runs on Mono), gathers stdout into a
 * locked buffer and waits for the started line. It then runs the test body, always kills the
 * process and deletes the copy. WaitFor polls the log, which is all the tests observe besides
 * their client connections, and no database is present.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Tests.Client;
using Xunit;

namespace SourceCode.Hosting.Tests.Server
{
    /// <summary>
    /// Runs the host server's start program as it ships, from a copy of its folder whose
    /// configuration file names free ports.
    /// </summary>
    public class HostServerStartTests
    {
        internal static string StartProgramFolder()
        {
            // tests/SourceCode.Hosting.Tests/bin/<Configuration>/net48 -> 299_.../start/bin/<Configuration>/net48
            string testBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(testBin));
            // Five levels up from net48 (configuration, bin, the test project, tests) reaches the
            // repository root.
            string root = Path.GetFullPath(Path.Combine(testBin, "..", "..", "..", "..", ".."));
            return Path.Combine(root, "299_SourceCodeHostingServerRuntime", "start", "bin", configuration, "net48");
        }

        private static string CopyWithPorts(int port, int workflowPort)
        {
            // A new GUID folder per run keeps parallel or repeated runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "hostserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(StartProgramFolder()))
            {
                // Log files from earlier runs are not copied.
                if (!file.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            string config = Path.Combine(folder, "SourceCode.Hosting.Server.exe.config");
            var xml = new XmlDocument();
            xml.Load(config);
            ((XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='port']")).SetAttribute("value", port.ToString());
            ((XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='workflowServerPort']")).SetAttribute("value", workflowPort.ToString());
            // Only the two port values change, and Run reads the port back from the copy, so it
            // waits for the rewritten port.
            xml.Save(config);
            return folder;
        }

        private static string Setting(string folder, string key)
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(folder, "SourceCode.Hosting.Server.exe.config"));
            return ((XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']")).GetAttribute("value");
        }

        /// <summary>
        /// Starts the copy and hands its process and its log so far to the test, then stops it.
        /// </summary>
        private static void Run(string folder, Action<Process, Func<string>> test)
        {
            bool onMono = Type.GetType("Mono.Runtime") != null;
            string exe = Path.Combine(folder, "SourceCode.Hosting.Server.exe");

            var output = new StringBuilder();
            // Output arrives on another thread, so appends and reads lock the same buffer.
            Func<string> log = () => { lock (output) return output.ToString(); };
            // On Mono the exe path is passed quoted to mono, so a temporary path with spaces stays
            // one argument.
            var info = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\"" : "")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            try
            {
                using (Process server = Process.Start(info))
                {
                    server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    server.BeginOutputReadLine();
                    try
                    {
                        // Stops waiting early if the process exits, so a crash fails the assertion
                        // at once with the log as its message.
                        Assert.True(WaitFor(() => server.HasExited || log().Contains("Host server started on port " + Setting(folder, "port")), 30), log());
                        test(server, log);
                    }
                    finally
                    {
                        // The process is killed whether the test passed or not, then given up to
                        // ten seconds to exit.
                        if (!server.HasExited)
                            server.Kill();
                        server.WaitForExit(10000);
                    }
                }
            }
            finally
            {
                // Deletion can fail while files are still held, and then the copy is left in the
                // temp folder.
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Checks every 100 ms, seconds × 10 times, then once more, so a condition that turns
            // true during the last sleep still counts. 30 seconds gives up to 301 checks.
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void StartedServerServesTheBaseApiAndWorkflowClientsOnTheirPortsAndHoldsCallsUntilTheDatabaseHasMadeItRunning()
        {
            // As the code's clients default: the host server on 5555, the workflow server on 5252.
            string shipped = StartProgramFolder();
            // The shipped configuration must keep the clients' default ports, and the setup file's
            // communication port must match the workflow port.
            Assert.Equal("5555", Setting(shipped, "port"));
            Assert.Equal("5252", Setting(shipped, "workflowServerPort"));
            var setup = new XmlDocument();
            setup.Load(Path.Combine(shipped, "K2Server.setup"));
            Assert.Equal("5252", setup.SelectSingleNode("//Communication/Port/@Value").Value);

            // Free ports are obtained before the copy is made, and those are the values the log
            // checks below expect.
            int port = SocketServiceFixture.FreePort(), workflowPort = SocketServiceFixture.FreePort();
            Run(CopyWithPorts(port, workflowPort), (server, log) =>
            {
                // Both rewritten ports appear in the log, each after the same 8102 prefix.
                Assert.Contains("8102 " + port, log());
                Assert.Contains("8102 " + workflowPort, log());
                Assert.Contains("SourceCode.SocketService.AsyncSocketService hosted", log());
                // Connecting to the workflow port must produce a log entry with the client's
                // loopback address; the client is closed straight after.
                using (var workflowClient = new TcpClient("127.0.0.1", workflowPort))
                    Assert.True(WaitFor(() => log().Contains("\t8123 127.0.0.1:"), 10), log());

                // The socket accepts the client, but its call waits for the running event
                // of this server, which comes from the host server database.
                var api = new SecurityManagementAPI();
                // Authenticate=False opens the connection without signing on.
                Assert.True(api.CreateConnection().Open("Host=127.0.0.1;Port=" + port + ";Authenticate=False"));
                Task<string[]> call = Task.Run(() => api.GetSecurityProviderList());
                // Splitting on the marker gives three pieces once it occurs twice: the workflow
                // client's entry and now the API connection's.
                Assert.True(WaitFor(() => log().Split(new[] { "\t8123 127.0.0.1:" }, StringSplitOptions.None).Length == 3, 10), log());
                // The call is still pending after two seconds, and no database connection was ever
                // logged.
                Assert.False(call.Wait(2000));
                Assert.DoesNotContain("Connected to the host server database", log());

                // When the server goes away the held call fails and the client is closed.
                server.Kill();
                // Task.Wait wraps the held call's failure in AggregateException.
                Assert.Throws<AggregateException>(() => call.Wait(10000));
                Assert.False(api.Connection.IsConnected);
            });
        }

        [Fact]
        public void TheServicesStartOnceTheDatabaseHasBeenTriedTheSyncServiceAmongThem()
        {
            Run(CopyWithPorts(SocketServiceFixture.FreePort(), SocketServiceFixture.FreePort()), (server, log) =>
            {
                string text = log();
                // Every listed service must appear in the log after the first database failure, so
                // the services start only once the connection attempt has failed.
                int tried = text.IndexOf("Could not connect to the host server database", StringComparison.Ordinal);
                Assert.True(tried >= 0, text);
                foreach (string service in new[] { "SourceCode.SocketService.AsyncSocketService", "SourceCode.Security.OAuth.Service.OAuthService",
                    "SourceCode.Sync.RuntimeMarshal.SecurityLabelConnector", "SourceCode.Sync.Runtime.SyncService" })
                    Assert.True(text.IndexOf(service, StringComparison.Ordinal) > tried, service + "\n" + text);
            });
        }
    }
}
