/*
 * Serves client query requests on a free local port. The constructor picks the port and starts an
 * HttpListener with a background loop. Serve records each request's XML and headers, then writes
 * the JSON built by Answer. Answer always begins with the response header object, carrying the
 * error if one was given; otherwise it appends an id and object pair for each Query action whose
 * object path name has an entry. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// A local SharePoint site that answers client query requests (/_vti_bin/client.svc/ProcessQuery):
    /// each Query action gets the JSON object given for the name of the object path it loads, or,
    /// when an error is given, the answer is that error.
    /// </summary>
    internal sealed class ProcessQueryStandIn : IDisposable
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Keyed by the Name attribute of an object path, such as Web or Lists.
        /// </summary>
        private readonly Dictionary<string, string> _objects;
        /// <summary>
        /// Raw JSON written as ErrorInfo; null means the answer succeeds.
        /// </summary>
        private readonly string _errorInfo;

        public ProcessQueryStandIn(Dictionary<string, string> objectsByPathName, string errorInfo = null)
        {
            _objects = objectsByPathName;
            _errorInfo = errorInfo;
            // Binding to port 0 picks a free port, which is released so the HttpListener can take
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(() => Serve());
        }

        public string Url { get; }
        public List<XElement> Requests { get; } = new List<XElement>();
        public List<WebHeaderCollection> Headers { get; } = new List<WebHeaderCollection>();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }

                var request = XElement.Load(context.Request.InputStream);
                // Requests and Headers are filled on the serving thread and read by the facts, so
                // additions are locked.
                lock (Requests)
                {
                    Requests.Add(request);
                    Headers.Add((WebHeaderCollection)context.Request.Headers);
                }

                var body = Encoding.UTF8.GetBytes(Answer(request));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private string Answer(XElement request)
        {
            // The first array element is the header object. Each answered query then adds its Id
            // and its JSON; for example, query 5 on the Web path appends ,5, followed by the Web
            // JSON.
            var answer = new StringBuilder("[{\"SchemaVersion\":\"15.0.0.0\",\"LibraryVersion\":\"16.0.0.0\",\"ErrorInfo\":" + (_errorInfo ?? "null") + ",\"TraceCorrelationId\":\"7f2e0c9e-1111-4c22-9d33-000000000001\"}");
            if (_errorInfo == null)
            {
                var paths = request.Element(Ns + "ObjectPaths").Elements().ToDictionary(p => (string)p.Attribute("Id"));
                // Only Query actions that name an object path can be answered.
                foreach (var query in request.Element(Ns + "Actions").Descendants(Ns + "Query").Where(q => q.Attribute("ObjectPathId") != null))
                {
                    string json;
                    // Paths without an entry are left out of the answer, so their queries get no
                    // object.
                    if (_objects.TryGetValue((string)paths[(string)query.Attribute("ObjectPathId")].Attribute("Name"), out json))
                        answer.Append(",").Append((string)query.Attribute("Id")).Append(",").Append(json);
                }
            }

            return answer.Append("]").ToString();
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which Serve catches before returning.
            _listener.Close();
        }
    }
}
