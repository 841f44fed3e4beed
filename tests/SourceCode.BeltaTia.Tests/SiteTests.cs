using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SourceCode.BeltaTia.Tests
{
    /// <summary>
    /// The designer site (040_SourceCodeBeltaTia/site, its bin filled by the build) under xsp4:
    /// its OWIN start maps Web API's controllers and SignalR's hubs over one container.
    /// </summary>
    public class SiteTests
    {
        private static (HttpStatusCode Status, string Body) Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }
        }

        [Fact]
        public void TheSiteAnswersFromItsControllersAndHubAndStopsAtTheHostServer()
        {
            string site = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SiteTests).Assembly.Location), "../../../../../040_SourceCodeBeltaTia/site"));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{site}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                string root = $"http://127.0.0.1:{port}/";

                var (status, body) = Get(root + "api/core/getappsettings");
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Equal("standalone", (string)JObject.Parse((string)JToken.Parse(body))["InstallType"]);

                (status, body) = Get(root + "signalR/negotiate?clientProtocol=1.5&connectionData=%5B%5D");
                Assert.Equal(HttpStatusCode.OK, status);
                var negotiation = JObject.Parse(body);
                Assert.Equal("/signalR", (string)negotiation["Url"]);
                Assert.False(string.IsNullOrEmpty((string)negotiation["ConnectionToken"]));

                // The instruction hub is served beside the collaboration hub; joining it asks the
                // host server whether the user may design.
                (status, body) = Get(root + "signalR/hubs");
                Assert.Contains("proxies['instructionHub']", body);
                (status, body) = Get(root + "signalR/negotiate?clientProtocol=1.5&connectionData=%5B%7B%22name%22%3A%22instructionhub%22%7D%5D");
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Contains("BaseAPI", body);

                // The designer's connection goes to the host server of the site's settings, which
                // is not running.
                (status, body) = Get(root + "api/useroptions/getuseroptions");
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                var error = JObject.Parse(body);
                while (error["InnerException"] != null)
                    error = (JObject)error["InnerException"];
                Assert.Equal(typeof(SocketException).FullName, (string)error["ExceptionType"]);
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
