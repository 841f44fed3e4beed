/*
 * Answers EWS-shaped SOAP requests from an HttpListener on a loopback port chosen when the object
 * is built. Tests register one body per operation with Answer, chaining the calls. A background
 * thread reads each request, appends its body to Requests, and wraps the registered body in an
 * envelope that declares the m and t prefixes the bodies use. Dispose closes the listener, which
 * ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SourceCode.SmartObjects.Services.Exchange.Tests
{
    /// <summary>
    /// Exchange Web Services on a free port of 127.0.0.1: each SOAP request is kept and answered
    /// with the body given for its operation (the SOAPAction's last segment), inside a SOAP
    /// envelope.
    /// </summary>
    internal sealed class EwsStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Maps an operation name to its SOAP body. Answer writes it from the test thread and Serve
        /// reads it without a lock, so answers are registered before the requests that need them.
        /// </summary>
        readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        /// <summary>
        /// Raw request bodies in arrival order. Serve appends under a lock on this list, and tests
        /// read its Last or Single entry.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public EwsStandIn()
        {
            // Binding to port 0 lets the system pick a free port. The socket is stopped at once so
            // HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = "http://127.0.0.1:" + port + "/EWS/Exchange.asmx";
            // The prefix is the port's root, so every path on the port is served, not only the Url
            // path.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public EwsStandIn Answer(string operation, string body)
        {
            _answers[operation] = body;
            return this;
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener; returning then ends the
                // thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // The header may be quoted, and a missing header gives an empty action that
                // matches no answer.
                string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"'), body;
                // A value ending in "/CreateItem" becomes "CreateItem". Without a slash,
                // LastIndexOf returns -1 and the whole value is kept.
                action = action.Substring(action.LastIndexOf('/') + 1);
                using (var reader = new StreamReader(context.Request.InputStream))
                    lock (Requests) Requests.Add(reader.ReadToEnd());
                // For an unregistered operation body stays null. The concatenation treats null as
                // empty, so an empty envelope is sent with status 500.
                _answers.TryGetValue(action, out body);
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                    "xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\"><s:Body>" + body + "</s:Body></s:Envelope>");
                context.Response.StatusCode = body == null ? 500 : 200;
                context.Response.ContentType = "text/xml; charset=utf-8";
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
