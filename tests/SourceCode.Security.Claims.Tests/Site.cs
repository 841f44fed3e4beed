using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SourceCode.Security.Claims.Tests
{
    /// <summary>
    /// The token service site (101_SourceCode/site) served by the xsp4 stand-in on a free port, as its
    /// README command serves it: its Web.config, Global.asax, modules and handlers run as they do there.
    /// </summary>
    internal sealed class Site : IDisposable
    {
        private readonly Process _server;
        private readonly string _url;

        public Site()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../101_SourceCode/site"));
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

        /// <summary>The status line, the headers and the body of the response to a GET.</summary>
        public string Request(string path, string query)
        {
            var request = (HttpWebRequest)WebRequest.Create(_url + path + "?" + query);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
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
                var text = new StringBuilder().Append((int)response.StatusCode + " " + response.StatusDescription + "\n");
                foreach (string name in response.Headers)
                    text.Append(name + ": " + response.Headers[name] + "\n");
                return text.Append("\n").Append(reader.ReadToEnd()).ToString();
            }
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }

    /// <summary>
    /// The token service's protected errors (StsError) in an application domain of their own: MachineKey
    /// reads System.Web's configuration, which takes over the configuration of the domain it runs in, and
    /// the host server tests read theirs.
    /// </summary>
    public sealed class ErrorProtection : MarshalByRefObject
    {
        public static ErrorProtection Start()
        {
            AppDomain domain = AppDomain.CreateDomain("ErrorProtection", null, AppDomain.CurrentDomain.SetupInformation);
            return (ErrorProtection)domain.CreateInstanceAndUnwrap(typeof(ErrorProtection).Assembly.FullName, typeof(ErrorProtection).FullName);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>The error's protected form.</summary>
        public string ProtectError(string message, string detail)
        {
            return new SourceCode.Security.Claims.Sts.StsError(message, detail).GetEncryptedError();
        }

        /// <summary>The message and detail read from a protected error.</summary>
        public string[] ReadError(string value)
        {
            var error = SourceCode.Security.Claims.Sts.StsError.DecryptError(value);
            return new[] { error.Message, error.Detail };
        }
    }
}
