/*
 * Answers as a report server's SOAP management endpoint for tests. The constructor picks a free
 * loopback port, starts an HttpListener on it and serves requests on a background thread. Each
 * request's operation name and body are recorded in Calls and Bodies, and the reply is a SOAP
 * envelope whose response element is named after the operation. Dispose closes the listener, which
 * ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SourceCode.Install.Package.Tests
{
    /// <summary>
    /// A report server management endpoint on a free local port: records each SOAP call and its body,
    /// lists the given catalog items (by default the folder "Reporting") as the only children and
    /// answers every other call empty.
    /// </summary>
    public sealed class ReportServerRecorder : IDisposable
    {
        private const string Ns = "http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _children;

        public ReportServerRecorder(string children = "<CatalogItem><Name>Reporting</Name><TypeName>Folder</TypeName></CatalogItem>")
        {
            _children = children;
            // Binding port 0 lets the system pick a free port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public List<string> Calls { get; } = new List<string>();

        public List<string> Bodies { get; } = new List<string>();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose has closed the listener, and the thread then
                // returns.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var call = context.Request.Headers["SOAPAction"].Trim('"');
                // Only the last path segment is kept, so an action ending in /ListChildren records
                // ListChildren; with no slash, -1 + 1 gives 0 and the whole action is used.
                call = call.Substring(call.LastIndexOf('/') + 1);
                // Both lists grow under one lock, so Calls[i] and Bodies[i] always belong to the
                // same request.
                lock (Calls)
                {
                    Calls.Add(call);
                    Bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                }
                // Only ListChildren returns content, the configured children wrapped in
                // CatalogItems; every other response element is empty.
                var result = call == "ListChildren" ? $"<CatalogItems>{_children}</CatalogItems>" : "";
                var reply = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + $"<{call}Response xmlns=\"{Ns}\">{result}</{call}Response></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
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
