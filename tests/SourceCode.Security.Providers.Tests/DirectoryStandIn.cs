/*
 * Fakes a directory REST service over HTTP on a loopback port. Each request is reduced to a key
 * made of the method, a space and the unescaped path and query. The key is looked up among the
 * answers registered through Answer: a match returns 200 with its JSON, anything else returns 404
 * with an error body that names the key. The Requests lock guards the recorded keys, the
 * Authorization headers and the answer lookup. Dispose stops the listener, and the serving thread
 * exits on the next GetContext.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// A directory's REST service on 127.0.0.1: each request ("GET /v1.0/users?$filter=...",
    /// unescaped) is answered with the JSON given for it, or 404. The requests and their
    /// Authorization headers are kept.
    /// </summary>
    internal sealed class DirectoryStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Authorizations = new List<string>();

        public DirectoryStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The Url ends in "/v1.0", so a client that uses it as a base address sends paths such
            // as "/v1.0/users/...", and the answer keys must start the same way.
            Url = "http://127.0.0.1:" + port + "/v1.0";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        public DirectoryStandIn Answer(string request, string json)
        {
            _answers[request] = json;
            return this;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                // Unescaping lets keys be written readably. For example,
                // "/v1.0/groups?%24filter=displayName%20eq%20'Sales'" becomes "GET
                // /v1.0/groups?$filter=displayName eq 'Sales'". UnescapeDataString does not turn
                // '+' into a space.
                string request = context.Request.HttpMethod + " " + Uri.UnescapeDataString(context.Request.Url.PathAndQuery);
                string json;
                lock (Requests)
                {
                    Requests.Add(request);
                    Authorizations.Add(context.Request.Headers["Authorization"]);
                    json = _answers.TryGetValue(request, out string answer) ? answer : null;
                }
                // A null json means no answer was registered, which gives a 404. The provider
                // under test sees this as a missing resource.
                context.Response.StatusCode = json == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(json ?? "{\"error\":{\"message\":\"Resource '" + request + "' does not exist.\"}}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, which ends the Serve loop.
            _listener.Stop();
            _listener.Close();
        }
    }
}
