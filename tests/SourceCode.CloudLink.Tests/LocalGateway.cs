/*
 * Serves HTTP on a loopback port chosen at construction, running a background loop until it is
 * disposed. Answer fills a table keyed by method and path; for each request, ServeAsync reads the
 * body, records the request, looks up the answer and writes it back. Each request is recorded
 * before its response is sent, so once a cmdlet has its reply, the request is already in Requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.CloudLink.Tests
{
    /// <summary>
    /// A gateway on this machine: answers each "METHOD path" with the status and body set for it (404 otherwise), and
    /// keeps every request it got.
    /// </summary>
    internal sealed class LocalGateway : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Tuple<int, string>> _answers = new Dictionary<string, Tuple<int, string>>();

        public LocalGateway()
        {
            // Port 0 makes the OS pick a free port; the probe is stopped at once so HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Uri = new Uri("http://127.0.0.1:" + port + "/");
            // The prefix built from the Uri ends in a slash, which HttpListener requires of every
            // prefix.
            _listener.Prefixes.Add(Uri.ToString());
            _listener.Start();
            // The serve loop is started without awaiting and ends only when the listener is
            // closed.
            Task.Run(ServeAsync);
        }

        public Uri Uri { get; }

        /// <summary>
        /// Each entry holds the method with path and query, the subscription key header (null when
        /// absent), and the request body.
        /// </summary>
        public ConcurrentQueue<Tuple<string, string, string>> Requests { get; } = new ConcurrentQueue<Tuple<string, string, string>>();

        public LocalGateway Answer(string methodAndPath, int status, string body = "")
        {
            // A repeat key overwrites the earlier answer; the method returns this so calls can be
            // chained.
            _answers[methodAndPath] = Tuple.Create(status, body);
            return this;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Dispose closes the listener, which makes the pending GetContextAsync throw;
                    // returning here is how the loop stops.
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                // The lookup key leaves out the query, so an answer for a path also serves that
                // path with query parameters.
                var key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                Requests.Enqueue(Tuple.Create(key + context.Request.Url.Query, context.Request.Headers["Ocp-Apim-Subscription-Key"], body));
                Tuple<int, string> answer;
                if (!_answers.TryGetValue(key, out answer))
                {
                    // Any method and path with no registered answer gets 404 with an empty body.
                    answer = Tuple.Create(404, string.Empty);
                }

                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
