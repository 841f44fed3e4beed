/*
 * Serves https for code that calls only fixed https addresses. The constructor points the
 * process's default web proxy at its loopback listener and makes certificate validation accept
 * only its own certificate; Dispose restores the proxy and clears that callback. Serve accepts
 * connections on a background thread and gives each one its own Tunnel thread. Tunnel reads the
 * CONNECT line for the target host, acknowledges it, then terminates TLS and reads one request.
 * Each request is recorded at the same index in Requests, Headers and Bodies before the test's
 * handler answers it, and the connection closes after that one response.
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

// The https stand-in sets this process's web proxy and certificate check while it lives: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// A local stand-in of a cloud service that the code reaches only at fixed https addresses:
    /// while it lives, this process's web proxy setting points at it (addresses on this machine
    /// bypass it). It takes each CONNECT, answers over TLS with the test certificate
    /// (stand-in.pfx, which the process then accepts), and keeps the requests it got
    /// ("METHOD https://host/path+query", the headers and the body).
    /// </summary>
    internal sealed class SecureStandIn : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor reads back from
        /// LocalEndpoint.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Func<string, string, Tuple<int, string>> _answer;
        /// <summary>
        /// The certificate file is loaded from the test assembly's folder and opened with its
        /// password.
        /// </summary>
        readonly X509Certificate2 _certificate = new X509Certificate2(Path.Combine(Path.GetDirectoryName(typeof(SecureStandIn).Assembly.Location), "stand-in.pfx"), "stand-in");
        /// <summary>
        /// Captured at construction so that Dispose can put the previous proxy back.
        /// </summary>
        readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;
        public readonly List<string> Requests = new List<string>();
        public readonly List<Dictionary<string, string>> Headers = new List<Dictionary<string, string>>();
        public readonly List<string> Bodies = new List<string>();

        public SecureStandIn(Func<string, string, Tuple<int, string>> answer)
        {
            _answer = answer;
            _listener.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port, true);
            // Any certificate other than the test certificate fails validation, and this callback
            // applies to the whole process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => _certificate.Equals(certificate);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                // AcceptTcpClient throws once Dispose stops the listener, and that ends the loop.
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                // One thread per connection, so a slow tunnel does not hold up the next CONNECT.
                new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
            }
        }

        void Tunnel(TcpClient client)
        {
            using (client)
            using (var network = client.GetStream())
            {
                // From "CONNECT host:443 HTTP/1.1" this keeps host and drops the port.
                string host = ReadHead(network)[0].Split(' ')[1].Split(':')[0];
                Write(network, "HTTP/1.1 200 Connection established\r\n\r\n");
                using (var tls = new SslStream(network))
                {
                    // No client certificate is requested and only TLS 1.2 is offered.
                    tls.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);
                    var head = ReadHead(tls);
                    // Header names compare without regard to case, a repeated header keeps its
                    // last value, and each value is everything after the first colon, trimmed.
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var line in head)
                        if (line.Contains(":"))
                            headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                    // Without a Content-Length header, the body is taken as empty.
                    var body = new byte[headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
                    // Read may return fewer bytes than asked for, so the loop runs until the
                    // declared length has arrived.
                    for (int read = 0; read < body.Length;)
                        read += tls.Read(body, read, body.Length - read);
                    string request = head[0].Split(' ')[0] + " https://" + host + head[0].Split(' ')[1];
                    // The lock keeps the three lists in step when several tunnels record at once.
                    lock (Requests)
                    {
                        Requests.Add(request);
                        Headers.Add(headers);
                        Bodies.Add(Encoding.UTF8.GetString(body));
                    }
                    var answer = _answer(request, Bodies[Bodies.Count - 1]);
                    byte[] content = Encoding.UTF8.GetBytes(answer.Item2);
                    // The reason phrase is fixed. Connection: close tells the client not to reuse
                    // the tunnel, because only one request is served per connection.
                    Write(tls, "HTTP/1.1 " + answer.Item1 + " Answer\r\nContent-Type: application/json\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    tls.Write(content, 0, content.Length);
                }
            }
        }

        /// <summary>
        /// Reads one byte at a time up to the blank line that ends the head, so no byte of the body
        /// or of the TLS handshake that follows is consumed. At end of stream it returns whatever
        /// it has.
        /// </summary>
        static List<string> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                head.Append((char)b);
            }
            // Empty lines are dropped, so element 0 is the request line.
            return new List<string>(head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        static void Write(Stream stream, string text)
        {
            // Heads are ASCII only; the JSON body is written separately as UTF-8.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Stopping the listener ends Serve, while tunnels already running go on with their
            // requests.
            _listener.Stop();
            WebRequest.DefaultWebProxy = _proxy;
            ServicePointManager.ServerCertificateValidationCallback = null;
        }
    }
}
