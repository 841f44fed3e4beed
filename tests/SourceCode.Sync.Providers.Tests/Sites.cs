/*
 * Two in-process servers for provider tests. LocalSite listens with HttpListener on a free
 * loopback port and answers each request on one background thread with the text the test's
 * function returns, recording method and path, body and headers under a lock on Requests.
 * SecureSite instead becomes the process's HTTPS proxy: it accepts each CONNECT on a loopback
 * TcpListener, gives the socket its own thread, completes a TLS handshake with a certificate
 * loaded beside the test assembly and answers one request per tunnel. Disposing either one stops
 * its listener, which ends the accept loop; SecureSite also puts the proxy settings back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SourceCode.Sync.Providers.Tests
{
    /// <summary>
    /// A local web site for the sources a provider reaches over plain HTTP: each request
    /// ("METHOD /path?query" with its body) is kept with its headers and answered as the test says.
    /// </summary>
    internal sealed class LocalSite : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, string, string> _answer;
        /// <summary>
        /// Requests, Bodies and Headers grow together under the Requests lock, so index i in each
        /// list describes the same request.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Bodies = new List<string>();
        public readonly List<WebHeaderCollection> Headers = new List<WebHeaderCollection>();

        public LocalSite(Func<string, string, string> answer)
        {
            _answer = answer;
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
            // HttpListener can claim that port for its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // A background thread does not keep the test process alive if a site is left
            // undisposed.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContext throw, and that ends the loop.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // Requests are recorded as, for example, "GET /_api/web/siteusers" with path and
                // query percent-decoded, the string the answer functions match with Contains.
                string request = context.Request.HttpMethod + " " + Uri.UnescapeDataString(context.Request.Url.PathAndQuery);
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Requests)
                {
                    Requests.Add(request);
                    Bodies.Add(body);
                    Headers.Add((WebHeaderCollection)context.Request.Headers);
                }

                string text;
                // An exception from the answer function becomes a 500 whose body is the exception
                // text, which is how a test simulates a failing endpoint.
                try { text = _answer(request, body); }
                catch (Exception e) { text = e.ToString(); context.Response.StatusCode = 500; }
                // A null answer goes out as an empty JSON object, and every answer is labelled
                // application/json whatever it holds.
                byte[] answer = Encoding.UTF8.GetBytes(text ?? "{}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// A local stand-in of a service that the code reaches only over https on its own host name:
    /// while it lives, this process's web proxy (and https_proxy) points at it. It takes each CONNECT, answers over
    /// TLS with the test certificate (which the process then accepts) and keeps the requests
    /// ("GET https://host/path?query") with their Authorization headers.
    /// </summary>
    internal sealed class SecureSite : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, string> _answer;
        /// <summary>
        /// The same certificate object is both served in the handshake and compared in the
        /// validation callback.
        /// </summary>
        private readonly X509Certificate2 _certificate = new X509Certificate2(Path.Combine(Path.GetDirectoryName(typeof(SecureSite).Assembly.Location), "stand-in.pfx"), "stand-in");
        /// <summary>
        /// The proxy in effect before construction is kept so Dispose can restore it.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Authorizations = new List<string>();

        public SecureSite(Func<string, string> answer)
        {
            _answer = answer;
            _listener.Start();
            string proxy = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
            WebRequest.DefaultWebProxy = new WebProxy(proxy, true);
            // Mono's HttpClient takes its proxy from the environment.
            Environment.SetEnvironmentVariable("https_proxy", proxy);
            // A server certificate passes only if it equals the loaded one, so while the site
            // lives a handshake succeeds with this site and fails with any other host.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => _certificate.Equals(certificate);
            // Mono's HttpClient checks certificates on its own unless its TLS settings say to ask
            // the process's check.
            MonoTlsSettings?.GetProperty("UseServicePointManagerCallback").SetValue(MonoTlsSettings.GetProperty("DefaultSettings").GetValue(null), true);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Resolved once per process; null where that assembly cannot be loaded.
        /// </summary>
        private static readonly Type MonoTlsSettings = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                // Each connection gets its own thread so a slow or stalled tunnel does not hold up
                // the accept loop.
                new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Any exception in a tunnel is swallowed here, since an unhandled exception on a
        /// background thread would bring down the whole test process.
        /// </summary>
        private void Tunnel(TcpClient client)
        {
            try
            {
                Answer(client);
            }
            catch (Exception)
            {
                // A tunnel the client drops ends here.
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (var network = client.GetStream())
            {
                // The head's first line is "CONNECT host:port HTTP/1.1"; its second word split at
                // the colon keeps just the host, so "api.test:443" gives "api.test".
                string host = ReadHead(network)[0].Split(' ')[1].Split(':')[0];
                // The client begins its TLS handshake on the same socket only after this 200
                // reply.
                Write(network, "HTTP/1.1 200 Connection established\r\n\r\n");
                using (var tls = new SslStream(network))
                {
                    // No client certificate is asked for, only TLS 1.2 is offered, and revocation
                    // is not checked.
                    tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    var head = ReadHead(tls);
                    string request = head[0].Split(' ')[0] + " https://" + host + Uri.UnescapeDataString(head[0].Split(' ')[1]);
                    lock (Requests)
                    {
                        Requests.Add(request);
                        // Find returns null when no Authorization header came, so Authorizations
                        // keeps one entry per request, null for anonymous calls.
                        Authorizations.Add(head.Find(h => h.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase)));
                    }

                    byte[] content = Encoding.UTF8.GetBytes(_answer(request));
                    // Content-Length and Connection: close tell the client where the body ends and
                    // that the tunnel closes after this single response.
                    Write(tls, "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    tls.Write(content, 0, content.Length);
                }
            }
        }

        private static List<string> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            // Reading one byte at a time stops exactly at the blank line, so nothing after the
            // head is consumed; after CONNECT the next bytes belong to the TLS handshake. If the
            // stream ends first, the partial head is returned.
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                head.Append((char)b);
            }

            // Empty entries are dropped, so the closing blank line never appears and index 0 is
            // always the request line.
            return new List<string>(head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            // Restores the earlier default proxy, clears https_proxy and removes the certificate
            // callback installed by the constructor.
            WebRequest.DefaultWebProxy = _proxy;
            Environment.SetEnvironmentVariable("https_proxy", null);
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
    }
}
