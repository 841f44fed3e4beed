/*
 * Serves test HTTP requests on a free loopback port. The constructor finds a port and starts the
 * listener. A background thread reads each request body as UTF-8 and passes the request and body
 * to the handler. The handler's tuple gives the status, content type and body, which are written
 * back with an exact content length and an X-Served-By header.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// A stand-in of an outside HTTP service on 127.0.0.1: each request is answered by the test's
    /// handler with a status, a content type and a body.
    /// </summary>
    sealed class LocalService : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<HttpListenerRequest, string, Tuple<int, string, string>> _handler;

        public LocalService(Func<HttpListenerRequest, string, Tuple<int, string, string>> handler)
        {
            _handler = handler;
            // Port 0 lets the system pick a free port. The probe is stopped so that HttpListener
            // can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which ends the thread.
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // Item1 is the status, Item2 the content type and Item3 the body text.
                var answer = _handler(context.Request, body);
                var bytes = Encoding.UTF8.GetBytes(answer.Item3);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = answer.Item2;
                context.Response.Headers["X-Served-By"] = "local";
                // The content length is the UTF-8 byte count, not the character count.
                context.Response.ContentLength64 = bytes.Length;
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
