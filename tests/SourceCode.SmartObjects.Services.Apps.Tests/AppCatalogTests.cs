/*
 * Tests the app catalog broker and its catalog client against an HttpListener run by the test
 * class. A background thread records each request as its method, path and query, and posted body,
 * then answers with the status and body held in _status and _body. Host builds a BrokerHost for
 * AppCatalogInstallerService with three fakes. One is a logger that keeps error messages in
 * _logged, one is a security manager whose database connection string points at port 1, and one is
 * a session manager with a fixed cookie. The host is then described with the listener as its base
 * URI. xUnit creates a new class instance for each test, so each test sets the response, gets its
 * own listener and lists, and closes them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Apps.Catalog;
using SourceCode.SmartObjects.Services.Management.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Apps.Tests
{
    /// <summary>
    /// The apps catalog broker (335) with its catalog client (342), loaded through the service
    /// broker, against a local stand-in of the catalog service that serves the catalog file a test
    /// gives.
    /// </summary>
    public class AppCatalogTests : IDisposable
    {
        /// <summary>
        /// A fixed id lets the tests build the expected query string and posted JSON from it.
        /// </summary>
        static readonly Guid AppId = new Guid("5b1d7f0a-2c4e-4b8d-9f3a-6e7c8d9a0b1c");
        readonly HttpListener _listener = new HttpListener();
        readonly string _baseUrl;
        readonly List<string> _requests = new List<string>();
        readonly List<string> _logged = new List<string>();
        /// <summary>
        /// Read by the serving thread on every request, so a test sets it before it calls Host or
        /// Execute.
        /// </summary>
        int _status = 200;
        /// <summary>
        /// Every test assigns the body before the first request reaches the listener.
        /// </summary>
        string _body;

        public AppCatalogTests()
        {
            // The port is picked at random from 19000 to 19999.
            int port = 19000 + new Random().Next(1000);
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            // A background thread does not keep the test process alive while it is blocked in
            // GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContext throw, and that ends the loop.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                // The posted body is read before the request is recorded, so the Install test can
                // look for JSON fields in the recorded line.
                string posted = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                // The list is written from the serving thread, so additions are made under a lock.
                lock (_requests)
                    _requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + posted);
                byte[] body = Encoding.UTF8.GetBytes(_body);
                context.Response.StatusCode = _status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it and completes the client's call.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// The client offers a certificate of the machine's root store by its thumbprint.
        /// </summary>
        static string Thumbprint()
        {
            // Throws if the machine's root store cannot be opened or holds no certificates.
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.OpenExistingOnly);
                return store.Certificates[0].Thumbprint;
            }
        }

        BrokerHost Host()
        {
            // Only LogErrorMessage calls are kept, with their arguments joined by "|". Tests can
            // then match the source method first and the exception type after it.
            var logger = Fake<ILogger>.Create((name, args) =>
            {
                if (name == "LogErrorMessage")
                    _logged.Add(string.Join("|", args));
                return null;
            });
            // Port 1 makes every database call the broker makes fail to connect. The tests look
            // for Snix_Connect in the results.
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetSessionConnectionString" ? "Host=127.0.0.1;Port=1" : null);
            var session = Fake<ISessionManager>.Create((name, args) => name == "get_CurrentSessionCookie" ? "session-1" : null);
            // GetHostedService returns the logger whatever type is asked for.
            var host = new BrokerHost(typeof(AppCatalogInstallerService),
                Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" ? logger : name == "GetSecurityManagerContext" ? (object)security : null),
                Fake<IServerMarshaling>.Create((name, args) => name == "GetSessionManagerContext" ? session : null));
            // The CDN endpoint is the prefix the broker puts on the relative icon and image paths.
            host.Describe(new Dictionary<string, string>
            {
                ["Base URI"] = _baseUrl,
                ["CDN Endpoint"] = "https://cdn.example",
                ["Thumbprint"] = Thumbprint(),
                ["AccessKey"] = "0f6c1e2d-3b4a-4c5d-8e9f-0a1b2c3d4e5f"
            });
            return host;
        }

        [Fact]
        public void GetDetails_ReadsTheAppFromTheCatalog_WithItsImagesOnTheCdn()
        {
            // iconURL and imageLarge have no leading slash and imageThumb has one. Both forms must
            // come out joined to the CDN with a single slash, for example "/img/t1.png" becomes
            // the endpoint plus "/img/t1.png".
            _body = "{\"id\":\"" + AppId + "\",\"displayName\":\"Expense Claims\",\"iconURL\":\"icons/expense.png\",\"version\":\"1.2\","
                + "\"appImages\":[{\"imageThumb\":\"/img/t1.png\",\"imageLarge\":\"img/l1.png\",\"imageMax\":\"img/m1.png\"}]}";
            var host = Host();
            // Describing the instance yields exactly these two objects, in this order.
            Assert.Equal(new[] { "AppCatalog.App", "AppCatalog.Deployment" },
                host.Instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")));

            var rows = host.Execute("AppCatalog.App", "GetDetails", new Dictionary<string, string> { ["Id"] = AppId.ToString() },
                "DisplayName", "Version", "IconUrl", "ImageThumb1", "ImageLarge1", "ImageThumb2");

            // The host's messages serve as the failure text if Execute returns null.
            Assert.True(rows != null, host.Messages);
            var row = Assert.Single(rows);
            Assert.Equal("Expense Claims", row["DisplayName"]);
            Assert.Equal("1.2", row["Version"]);
            Assert.Equal("https://cdn.example/icons/expense.png", row["IconUrl"]);
            Assert.Equal("https://cdn.example/img/t1.png", row["ImageThumb1"]);
            Assert.Equal("https://cdn.example/img/l1.png", row["ImageLarge1"]);
            // The catalog returned only one image set, so the second thumbnail is empty. The ??
            // operator lets either null or DBNull pass.
            Assert.Equal(DBNull.Value, row["ImageThumb2"] ?? DBNull.Value);
            // The app id and access key go in the query of a GET. StartsWith ignores the empty
            // posted body at the end of the recorded line.
            Assert.StartsWith("GET /api/apps/getappdetails?appDetailId=" + AppId + "&accessKey=0f6c1e2d-3b4a-4c5d-8e9f-0a1b2c3d4e5f", Assert.Single(_requests));
        }

        [Fact]
        public void CatalogClient_EncodesTheValuesItPutsInTheQuery()
        {
            _body = "[]";
            // Uses the client directly without the broker. The using block disposes it after the
            // call.
            using (var client = new SourceCode.Apps.Catalog.Client(new Uri(_baseUrl), Thumbprint()))
                Assert.Empty(client.GetApps("Cloud", "5.0", Guid.Empty, Guid.Empty, Guid.Empty, "ann", "Dev tenant", "R&D", "a=b"));

            var request = Assert.Single(_requests);
            // "&" becomes %26 and "=" becomes %3D, so these values cannot break the query apart.
            // The trailing space is the separator before the empty posted body.
            Assert.Contains("&owner=R%26D&info=a%3Db ", request);
        }

        [Fact]
        public void GetDetails_LogsTheCatalogsServerError_ThenWritesItToTheHostDatabase()
        {
            _status = 500;
            // The error body mimics a web API error with ExceptionMessage and StackTrace fields.
            _body = "{\"Message\":\"An error has occurred.\",\"ExceptionMessage\":\"App not published\",\"StackTrace\":\"at Catalog.Get()\"}";
            var host = Host();

            // The catalog's 500 response makes the call return no rows.
            Assert.Null(host.Execute("AppCatalog.App", "GetDetails", new Dictionary<string, string> { ["Id"] = AppId.ToString() }, "DisplayName"));
            // The logged entry names Application.GetDetails and an HttpException, and joins the
            // server's message and stack trace with CRLF.
            Assert.Contains(_logged, m => m.StartsWith("SourceCode.SmartObjects.Services.Apps.Catalog.Application.GetDetails|System.Web.HttpException") && m.Contains("App not published\r\nat Catalog.Get()"));
            // After logging, the broker tries to write the error to the host database, which fails
            // to connect at port 1.
            Assert.Contains("Snix_Connect", host.Messages);
        }

        [Fact]
        public void Install_RecordsTheAcquisitionWithTheCatalog_ThenReadsTheInstallFolderFromTheHostDatabase()
        {
            // The catalog answers the acquisition record with a JSON string holding an id.
            _body = "\"7d3e9a41-0c2b-4f6e-8a5d-1b2c3d4e5f60\"";
            var host = Host();
            var inputs = new Dictionary<string, string>
            {
                ["Id"] = AppId.ToString(),
                ["InstallContent"] = "<file><name>app.kspx</name><content>UEsDBA==</content></file>",
                ["AdditionalInfo"] = "from test"
            };

            // The acquisition is recorded first. Reading the install folder from the host database
            // then fails, so no rows come back.
            Assert.Null(host.Execute("AppCatalog.Deployment", "Install", inputs, "DeploymentResult"));
            var posted = Assert.Single(_requests);
            Assert.StartsWith("POST /api/audit/recordacquisition ", posted);
            // The posted JSON carries the app id and the additional info from the inputs.
            Assert.Contains("\"AppDetailID\":\"" + AppId + "\"", posted);
            Assert.Contains("\"AdditionalInfo\":\"from test\"", posted);
            // Deployment.Deploy logs the connection failure that ended the install.
            Assert.Contains(_logged, m => m.StartsWith("SourceCode.SmartObjects.Services.Apps.Catalog.Deployment.Deploy|") && m.Contains("Snix_Connect"));
        }
    }
}
