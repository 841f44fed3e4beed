/*
 * Starts the Xsp4 program under mono as its own process, serving a temporary site, and checks it
 * over HTTP. The site has a minimal Web.config and a page that echoes the request method and the
 * name value. GET and form POST requests are answered by the page, and a path holding ':' is
 * answered with a server error.
 */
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
        public void ServesAPageToAGetAndAFormPostAndAnswersAPathItCannotServe()
        {
            string root = Path.Combine(Path.GetTempPath(), "xsp4-site-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "Web.config"), "<configuration />");
            File.WriteAllText(Path.Combine(root, "Default.aspx"), "<%@ Page Language=\"C#\" %><%= Request.HttpMethod %> <%= Request[\"name\"] %>");
            // The listener only finds a free port and releases it, so the server can bind that
            // port.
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
                // Blocks until the server prints its first line, so no request is sent before it
                // listens.
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                // With no proxy, requests go straight to the loopback address.
                var client = new WebClient { Proxy = null };
                string url = $"http://127.0.0.1:{port}/Default.aspx";
                // The query string gives "GET a". The form field in the POST gives "POST b".
                Assert.Equal("GET a", client.DownloadString(url + "?name=a"));
                Assert.Equal("POST b", Encoding.UTF8.GetString(client.UploadValues(url, new NameValueCollection { { "name", "b" } })));

                // Mono takes no path holding ':' for a virtual path: System.Web throws before its error
                // handling, and the server answers with the error.
                var refused = Assert.Throws<WebException>(() => client.DownloadString($"http://127.0.0.1:{port}/Users(K2:alice)"));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)refused.Response).StatusCode);
                Assert.Contains("is not a valid virtual path", new StreamReader(refused.Response.GetResponseStream()).ReadToEnd());
            }
            finally
            {
                // Runs even when an assertion fails, so the server process and the site folder are
                // always cleaned up.
                server.Kill();
                Directory.Delete(root, true);
            }
        }
    }
}
