using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SourceCode.Services.Web.Tests
{
    /// <summary>
    /// A site folder of the repository served by the xsp4 stand-in on a free port, as its README
    /// command serves it.
    /// </summary>
    internal sealed class Site : IDisposable
    {
        private readonly Process _server;
        private readonly string _url;

        public Site(string folder)
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..", folder));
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
            _url = $"http://127.0.0.1:{port}/";
        }

        /// <summary>The status and body of a GET, signed in with Basic "user:password" credentials if given.</summary>
        public (HttpStatusCode Status, string Body) Get(string path, string credentials = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url + path);
            request.Proxy = null;
            if (credentials != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            request.Accept = "application/json";
            request.Timeout = 120000;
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
