/*
 * Serves plain http on a random loopback port, so a broker can be pointed at it through its URL
 * setting. The constructor tries ports until HttpListener starts, then a single background thread
 * handles requests one after another. Each request is recorded in Requests, Headers and Bodies
 * under a lock and then answered with the status and JSON the handler gives. Dispose closes the
 * listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// A local stand-in of a cloud service: an HTTP listener on 127.0.0.1 that answers each
    /// request through the test's handler and keeps the requests it got ("METHOD path+query",
    /// the headers and the body).
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<string, string, Tuple<int, string>> _answer;
        public readonly List<string> Requests = new List<string>();
        public readonly List<NameValueCollection> Headers = new List<NameValueCollection>();
        public readonly List<string> Bodies = new List<string>();
        /// <summary>
        /// Ends with a slash, so tests append relative paths such as "services/oauth2/authorize"
        /// directly.
        /// </summary>
        public readonly string Url;

        /// <param name="answer">Takes "METHOD path+query" and the body, gives the status and JSON.</param>
        public StandIn(Func<string, string, Tuple<int, string>> answer)
        {
            _answer = answer;
            // Tries up to six random ports from 19000 to 19999. The sixth failure is not caught
            // and escapes the constructor.
            for (int attempt = 0; ; attempt++)
            {
                Url = "http://127.0.0.1:" + (19000 + new Random().Next(1000)) + "/";
                // The prefixes are cleared so the port from a failed attempt is not left
                // registered.
                _listener.Prefixes.Clear();
                _listener.Prefixes.Add(Url);
                try { _listener.Start(); break; }
                catch (HttpListenerException) when (attempt < 5) { }
            }
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and that ends the thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery, body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                lock (Requests)
                {
                    Requests.Add(request);
                    Headers.Add(context.Request.Headers);
                    Bodies.Add(body);
                }
                // The handler runs on this one thread, so requests are answered in arrival order
                // and a slow handler delays the next one.
                var answer = _answer(request, body);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it to the client before the next request is taken.
                context.Response.Close();
            }
        }

        /// <summary>
        /// A 200 answer carrying the given JSON.
        /// </summary>
        public static Tuple<int, string> Ok(string json) => Tuple.Create(200, json);

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
