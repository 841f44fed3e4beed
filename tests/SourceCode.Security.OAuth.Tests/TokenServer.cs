/*
 * Runs a fake token endpoint over HTTP on a loopback port. A background thread serves each request
 * in turn: it records the request body and Authorization header, then answers with whatever Reply
 * and Status hold at that moment. Tests set Reply and Status before the call under test and read
 * Bodies and Authorizations afterwards. Dispose closes the listener, which makes the blocked
 * GetContext throw and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SourceCode.Security.OAuth.Tests
{
    /// <summary>
    /// Stand-in of an identity provider's token endpoint on a free loopback port: it answers each
    /// request with the JSON it is given and keeps the requests it saw.
    /// </summary>
    internal sealed class TokenServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;
        public readonly List<string> Bodies = new List<string>();
        public readonly List<string> Authorizations = new List<string>();
        public readonly string Url;
        public string Reply = "{}";
        public int Status = 200;

        public TokenServer()
        {
            // Binding to port 0 lets the OS choose a free loopback port, which is read back and
            // released so that HttpListener can claim it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Url = "http://127.0.0.1:" + port + "/token";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request arrives; once Dispose has closed the listener
                // it throws, and the thread returns.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                using (var reader = new StreamReader(context.Request.InputStream))
                    lock (Bodies) Bodies.Add(reader.ReadToEnd());
                // The Bodies lock also guards Authorizations. A request without the header adds
                // null, so both lists stay aligned by index.
                lock (Bodies) Authorizations.Add(context.Request.Headers["Authorization"]);
                // Reply and Status are read for each request, so changing them affects only later
                // requests.
                byte[] reply = Encoding.UTF8.GetBytes(Reply);
                context.Response.StatusCode = Status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
