/*
 * Runs a minimal HTTP server for client tests on a free loopback port. The constructor starts an
 * HttpListener and a background loop. For every request, the loop stores the method, unescaped
 * path and query, content type and body in public fields, then answers with the same status and
 * JSON body. A test sends through a client from CreateClient and then reads the fields; Dispose
 * closes the listener, which ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using SourceCode.Configuration.Client;

namespace SourceCode.Configuration.Tests
{
    /// <summary>
    /// The test's own HTTP server on 127.0.0.1: it records the last request and gives one canned answer.
    /// </summary>
    internal sealed class FakeConfigurationService : IDisposable
    {
        // A self-signed "CN=Environment Owner, O=CALRELIO" certificate (public part only) for ConfigurationClient.Create.
        private const string CertificateDer = "MIIBtTCCAVugAwIBAgIUaFyg+S96ohgK0yxI/DDqD6qR3lwwCgYIKoZIzj0EAwIwLzEaMBgGA1UEAwwRRW52aXJvbm1lbnQgT3duZXIxETAPBgNVBAoMCENBTFJFTElPMCAXDTI2MTIxMzEwMDYxMloYDzIxMjYxMTE5MTAwNjEyWjAvMRowGAYDVQQDDBFFbnZpcm9ubWVudCBPd25lcjERMA8GA1UECgwIQ0FMUkVMSU8wWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAAQeeW0ei/Zi3GDhqwYo2UJYFrTloFeGtecOQwXWzJGcC151vPqO+WSxVa0eC4jDYE15nawCDHykajSJfqbtEHZwo1MwUTAdBgNVHQ4EFgQUaq+dk/Mj33WDHtBfBy/3UEV/F0UwHwYDVR0jBBgwFoAUaq+dk/Mj33WDHtBfBy/3UEV/F0UwDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiBeX+5GLYWWxr3GMF4NvmlXYPkTotqjPuGHoUlNhHCclgIhANKc3lwJF5DBoIuHOo6O4kYgOLguhkXSibsbGi5uE2bs";

        /// <summary>
        /// A fixed environment id, used by every client and, through Env, in the expected routes.
        /// </summary>
        public static readonly Guid EnvironmentId = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        private readonly HttpListener _listener = new HttpListener();
        private readonly int _status;
        private readonly string _answer;

        /// <summary>
        /// Overwritten by each request. The response is sent only after they are set, so they are
        /// current once the client call returns.
        /// </summary>
        public string Method, PathAndQuery, ContentType, Body;

        public FakeConfigurationService(int status = 200, string answer = "")
        {
            _status = status;
            _answer = answer;
            Uri = new Uri($"http://127.0.0.1:{FreePort()}/");
            _listener.Prefixes.Add(Uri.ToString());
            _listener.Start();
            // Serving runs in the background; the constructor returns once the listener has
            // started.
            Task.Run(Serve);
        }

        public Uri Uri { get; }

        public static string Env => EnvironmentId.ToString();

        public ConfigurationClient CreateClient() => CreateClient(Uri);

        public static ConfigurationClient CreateClient(Uri endpoint) => ConfigurationClient.Create(endpoint, EnvironmentId, new X509Certificate2(Convert.FromBase64String(CertificateDer)));

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, and that ends the loop.
                try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch { return; }

                Method = context.Request.HttpMethod;
                // Unescaped, so tests can write expected routes and query values as plain text.
                PathAndQuery = Uri.UnescapeDataString(context.Request.Url.PathAndQuery);
                ContentType = context.Request.ContentType;
                using (var reader = new StreamReader(context.Request.InputStream))
                    Body = reader.ReadToEnd();

                var bytes = Encoding.UTF8.GetBytes(_answer);
                context.Response.StatusCode = _status;
                context.Response.ContentType = "application/json";
                // An empty answer gives a length of 0, so the client gets a response with no body.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public static int FreePort()
        {
            // Binds port 0 so the system picks a free loopback port, then reads that port and
            // releases it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
