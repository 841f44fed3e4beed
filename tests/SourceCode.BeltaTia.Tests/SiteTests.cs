using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

        private static readonly string Folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SiteTests).Assembly.Location), "../../../../../040_SourceCodeBeltaTia/site"));

        /// <summary>The site under xsp4 on a free port; root is its address.</summary>
        private static Process Serve(out string root)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{Folder}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
            root = $"http://127.0.0.1:{port}/";
            return server;
        }

        [Fact]
        public void TheSiteAnswersFromItsControllersAndHubAndStopsAtTheHostServer()
        {
            var server = Serve(out string root);
            try
            {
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

        [Fact]
        public void TheSitesHandlersServeItsStyleSheetsScriptPackagesAndSearchStream()
        {
            string name = "handlers-test-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Folder, name + ".css"), ".a { background: url(img/a.png); }");
            File.WriteAllText(Path.Combine(Folder, name + ".json"), "[\"" + name + ".css\"]");
            var server = Serve(out string root);
            try
            {
                // A style sheet's url()s are versioned with the site's file version.
                var (status, body) = Get(root + name + ".css");
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Matches(@"^\.a \{ background: url\(img/a\.png\?_v=[0-9.]+\); \}$", body);

                // A package list is answered with the scripts it names; a name that climbs out of the site is refused.
                (status, body) = Get(root + "Package.ashx?list=" + name + ".json");
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Equal(".a { background: url(img/a.png); }\r\n", (string)JArray.Parse(body)[0]);
                Assert.Equal(HttpStatusCode.BadRequest, Get(root + "Package.ashx?list=../" + name + ".json").Status);

                // The search stream sends its first items before it ends.
                var request = (HttpWebRequest)WebRequest.Create(root + "Search.ashx");
                request.Proxy = null;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    Assert.Equal("{ 'item0': 'item 0' }", new string(Enumerable.Range(0, 21).Select(i => (char)reader.Read()).ToArray()));
            }
            finally
            {
                server.Kill();
                File.Delete(Path.Combine(Folder, name + ".css"));
                File.Delete(Path.Combine(Folder, name + ".json"));
            }
        }

        /// <summary>
        /// A path of the anti-forgery ignore list skips the check of the site's module for that path alone: a
        /// handler type first seen on an ignored path is still checked on its other paths. The list is the one the
        /// module reads from the configuration, which System.Web's configuration hides once other tests start it.
        /// </summary>
        [Fact]
        public void AnIgnoredPathSkipsTheAntiForgeryCheckForThatPathAlone()
        {
            new DefaultHttpModule();
            var ignoreList = (System.Collections.Generic.HashSet<string>)typeof(DefaultHttpModule).GetField("XSRFIgnoreFilePathList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            ignoreList.Add("Export.ashx");
            var handler = new TokenValidatingHandler();
            Func<string, AntiXsrfCheckResult> check = path =>
                DefaultHttpModule.ValidateRequestHandler(new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, path, "", TextWriter.Null)), new System.Web.HttpCookieCollection(), handler);

            Assert.Equal(AntiXsrfCheckResult.PASSED, check("Export.ashx"));
            Assert.Equal(AntiXsrfCheckResult.COOKIE_NOT_SUPPLIED, check("Search.ashx"));
        }

        [ValidateAntiXSRFToken]
        private class TokenValidatingHandler : System.Web.IHttpHandler
        {
            public bool IsReusable => false;

            public void ProcessRequest(System.Web.HttpContext context)
            {
            }
        }
    }
}
