/*
 * Tests the cloud storage broker's Folder object against an HttpListener on a random port. The
 * serving thread records each request's method, path and query, and Authorization header, then
 * answers with _status and _body. Host supplies the configuration through a fake security manager.
 * Its GetHostServerConfigurationValue returns the base URL, account and key by their bracketed
 * names and returns null for any other name. A logger is handed over only when ILogger is asked
 * for. Before any call, Host also writes a token into the instance's oauthtoken element, and
 * requests carry that token as their Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Cloud.Tests
{
    /// <summary>
    /// The cloud storage broker (171), hosted with the host server's configuration values, against
    /// a local stand-in of the cloud elements API.
    /// </summary>
    public class CloudStorageTests : IDisposable
    {
        /// <summary>
        /// The broker's method and property names all start with this prefix.
        /// </summary>
        const string Prefix = "com_k2_cloud_storage_";
        readonly HttpListener _listener = new HttpListener();
        readonly string _baseUrl;
        readonly List<string> _requests = new List<string>();
        int _status = 200;
        /// <summary>
        /// An empty JSON array, used when a test sets no body.
        /// </summary>
        string _body = "[]";

        public CloudStorageTests()
        {
            int port = 18000 + new Random().Next(1000);
            // The base URL includes the API path, so the listener answers only under it and the
            // asserted path includes it.
            _baseUrl = "http://127.0.0.1:" + port + "/elements/api-v2/";
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                lock (_requests)
                    _requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.Headers["Authorization"]);
                byte[] body = Encoding.UTF8.GetBytes(_body);
                context.Response.StatusCode = _status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        BrokerHost Host()
        {
            var values = new Dictionary<string, string> { ["[INTEGRATION_BASE_URL]"] = _baseUrl, ["[ACCOUNT_ID]"] = "account", ["[INTEGRATOR_KEY]"] = "key" };
            // Any configuration name not in the dictionary gives null.
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetHostServerConfigurationValue" && values.ContainsKey((string)args[0]) ? values[(string)args[0]] : null);
            var logger = Fake<ILogger>.Create((name, args) => null);
            var host = new BrokerHost(typeof(Broker),
                Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && (Type)args[0] == typeof(ILogger) ? logger : null),
                Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null));
            host.Describe(new Dictionary<string, string>());
            // Single throws unless the description has exactly one oauthtoken element.
            host.Instance.Descendants("oauthtoken").Single().Value = "Element token-1";
            return host;
        }

        [Fact]
        public void ListContents_ListsTheFolderThatTheCloudElementsApiReturns()
        {
            _body = "[{\"path\":\"/docs/sub\",\"name\":\"sub\",\"directory\":true}]";
            var host = Host();

            // The path is given as "docs", without a leading slash.
            var rows = host.Execute("Folder", "com_k2_cloud_storage_ListContents", new Dictionary<string, string> { [Prefix + "Path"] = "docs" }, Prefix + "Name", Prefix + "Directory");

            Assert.True(rows != null, host.Messages);
            var row = Assert.Single(rows);
            Assert.Equal("sub", row[Prefix + "Name"]);
            // The boolean directory flag comes back as the string "True".
            Assert.Equal("True", row[Prefix + "Directory"]);
            // The broker adds a leading slash, encodes it as %2f, and puts isoDates and fetchTags
            // first. The token from the instance is sent verbatim as the header.
            Assert.Equal("GET /elements/api-v2/folders/contents?isoDates=True&fetchTags=True&path=%2fdocs Element token-1", Assert.Single(_requests));
        }

        [Fact]
        public void AFailedCall_ReportsTheApiMessageWithTheProviderMessage()
        {
            _status = 404;
            // The error body carries both a message and a providerMessage.
            _body = "{\"message\":\"No folder found\",\"providerMessage\":\"path /none\"}";
            var host = Host();

            Assert.Null(host.Execute("Folder", Prefix + "ListContents", new Dictionary<string, string> { [Prefix + "Path"] = "none" }, Prefix + "Name"));
            // The two messages are reported as "message (providerMessage)".
            Assert.Contains("No folder found (path /none)", host.Messages);
        }
    }
}
