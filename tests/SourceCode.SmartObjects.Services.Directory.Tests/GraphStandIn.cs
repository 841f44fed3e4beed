/*
 * A background thread takes requests one at a time from an HttpListener, records each one, and
 * writes back the canned JSON or a 404 error body. The three recorded lists are filled, and the
 * answer is looked up, under a lock on Requests. Answer may be called while the thread runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The Graph service on 127.0.0.1:5495, the address the test configuration gives the Graph
    /// client: each request ("GET /v1.0/users/id?$select=...", unescaped) is answered with the JSON
    /// given for its path and query, or 404. The requests, their bodies and Authorization headers
    /// are kept.
    /// </summary>
    internal sealed class GraphStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public readonly List<string> Bodies = new List<string>();
        public readonly List<string> Authorizations = new List<string>();

        public GraphStandIn()
        {
            _listener.Prefixes.Add("http://127.0.0.1:5495/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public GraphStandIn Answer(string request, string json)
        {
            // A later answer for the same request replaces the earlier one.
            _answers[request] = json;
            return this;
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose stops the listener, which ends the thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // The key is the method, a space, and the unescaped path and query, so answer keys
                // are written unescaped.
                string request = context.Request.HttpMethod + " " + Uri.UnescapeDataString(context.Request.Url.PathAndQuery), json;
                lock (Requests)
                {
                    Requests.Add(request);
                    using (var reader = new StreamReader(context.Request.InputStream))
                        Bodies.Add(reader.ReadToEnd());
                    // Null is recorded when the request has no Authorization header.
                    Authorizations.Add(context.Request.Headers["Authorization"]);
                    json = _answers.TryGetValue(request, out string answer) ? answer : null;
                }
                context.Response.StatusCode = json == null ? 404 : 200;
                // The 404 body names the unanswered request.
                byte[] body = Encoding.UTF8.GetBytes(json ?? "{\"error\":{\"message\":\"Resource '" + request + "' does not exist.\"}}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
