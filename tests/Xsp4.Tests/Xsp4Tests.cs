using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Xsp4.Tests
{
    public class Xsp4Tests
    {
        [Fact]
        public void ServesAPageToAGetAndAFormPost()
        {
            string root = Path.Combine(Path.GetTempPath(), "xsp4-site-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "Web.config"), "<configuration />");
            File.WriteAllText(Path.Combine(root, "Default.aspx"), "<%@ Page Language=\"C#\" %><%= Request.HttpMethod %> <%= Request[\"name\"] %>");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Program).Assembly.Location}\" --root \"{root}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                var client = new WebClient { Proxy = null };
                string url = $"http://127.0.0.1:{port}/Default.aspx";
                Assert.Equal("GET a", client.DownloadString(url + "?name=a"));
                Assert.Equal("POST b", Encoding.UTF8.GetString(client.UploadValues(url, new NameValueCollection { { "name", "b" } })));
            }
            finally
            {
                server.Kill();
                Directory.Delete(root, true);
            }
        }
    }
}
