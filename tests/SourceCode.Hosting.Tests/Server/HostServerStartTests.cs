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
    /// configuration file names a free port.
    /// </summary>
    public class HostServerStartTests
    {
        private static string StartProgramFolder()
        {
            // tests/SourceCode.Hosting.Tests/bin/<Configuration>/net48 -> 299_.../start/bin/<Configuration>/net48
            string testBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(testBin));
            string root = Path.GetFullPath(Path.Combine(testBin, "..", "..", "..", "..", ".."));
            return Path.Combine(root, "299_SourceCodeHostingServerRuntime", "start", "bin", configuration, "net48");
        }

        private static string CopyWithPort(int port)
        {
            string folder = Path.Combine(Path.GetTempPath(), "hostserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(StartProgramFolder()))
            {
                if (!file.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            string config = Path.Combine(folder, "SourceCode.Hosting.Server.exe.config");
            var xml = new XmlDocument();
            xml.Load(config);
            ((XmlElement)xml.SelectSingleNode("/configuration/appSettings/add[@key='port']")).SetAttribute("value", port.ToString());
            xml.Save(config);
            return folder;
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void StartedServerListensOnItsPortAndHoldsClientCallsUntilTheDatabaseHasMadeItRunning()
        {
            int port = SocketServiceFixture.FreePort();
            string folder = CopyWithPort(port);
            bool onMono = Type.GetType("Mono.Runtime") != null;
            string exe = Path.Combine(folder, "SourceCode.Hosting.Server.exe");

            var output = new StringBuilder();
            Func<string> log = () => { lock (output) return output.ToString(); };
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
                        Assert.True(WaitFor(() => server.HasExited || log().Contains("Host server started on port " + port), 30), log());
                        Assert.Contains("8102 " + port, log());
                        Assert.Contains("SourceCode.SocketService.AsyncSocketService hosted", log());

                        // The socket accepts the client, but its call waits for the running event
                        // of this server, which comes from the host server database.
                        var api = new SecurityManagementAPI();
                        Assert.True(api.CreateConnection().Open("Host=127.0.0.1;Port=" + port + ";Authenticate=False"));
                        Task<string[]> call = Task.Run(() => api.GetSecurityProviderList());
                        Assert.True(WaitFor(() => log().Contains("\t8123 127.0.0.1:"), 10), log());
                        Assert.False(call.Wait(2000));
                        Assert.DoesNotContain("Connected to the host server database", log());

                        // When the server goes away the held call fails and the client is closed.
                        server.Kill();
                        Assert.Throws<AggregateException>(() => call.Wait(10000));
                        Assert.False(api.Connection.IsConnected);
                    }
                    finally
                    {
                        if (!server.HasExited)
                            server.Kill();
                        server.WaitForExit(10000);
                    }
                }
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
