using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SourceCode.Scim.Viewflow.Tests
{
    /// <summary>
    /// A site folder of the repository served by the xsp4 stand-in on a free port, as its README
    /// command serves it.
    /// </summary>
    internal sealed class Site : IDisposable
    {
        private readonly Process _server;
        private readonly StringBuilder _output = new StringBuilder();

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
            _server.OutputDataReceived += (sender, line) => { lock (_output) _output.AppendLine(line.Data); };
            _server.BeginOutputReadLine();
            Assert.True(Traced("Listening on"));
            Url = $"http://127.0.0.1:{port}/";
        }

        public string Url { get; }

        /// <summary>Whether the server's output (the site's trace) shows the text within half a minute.</summary>
        public bool Traced(string text)
        {
            return SpinWait.SpinUntil(() => { lock (_output) return _output.ToString().Contains(text); }, 30000);
        }

        /// <summary>The status, redirect and body of a request; a body is sent as JSON, credentials ("user:password") as Basic.</summary>
        public (HttpStatusCode Status, Uri Location, string Body) Send(string method, string path, string json = null, string credentials = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Proxy = null;
            // The browser's language, which the viewer's page and texts script take their culture from.
            request.Headers[HttpRequestHeader.AcceptLanguage] = "en-US";
            if (credentials != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            request.Method = method;
            request.AllowAutoRedirect = false;
            if (json != null)
            {
                request.ContentType = "application/json";
                using (var body = request.GetRequestStream())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    body.Write(bytes, 0, bytes.Length);
                }
            }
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
                string location = response.Headers["Location"];
                return (response.StatusCode, location == null ? null : new Uri(location), reader.ReadToEnd());
            }
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }
}
