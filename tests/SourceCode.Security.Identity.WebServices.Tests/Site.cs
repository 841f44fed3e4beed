using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SourceCode.Security.Identity.WebServices.Tests
{
    /// <summary>
    /// The identity web services' site served by the xsp4 stand-in on a free port, as its README command
    /// serves it; requests keep their session cookie and follow redirects, as a browser does.
    /// </summary>
    public sealed class Site : IDisposable
    {
        private readonly Process _server;
        private readonly CookieContainer _cookies = new CookieContainer();

        public Site()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../160_SourceCodeSecurityIdentityWebSer/site"));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{root}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Assert.StartsWith("Listening on", _server.StandardOutput.ReadLine());
            Url = $"http://127.0.0.1:{port}/";
        }

        public string Url { get; }

        /// <summary>The status and body of a GET, after its redirects.</summary>
        public (HttpStatusCode Status, string Body) Get(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Proxy = null;
            request.CookieContainer = _cookies;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return (response.StatusCode, reader.ReadToEnd());
            }
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }
}
