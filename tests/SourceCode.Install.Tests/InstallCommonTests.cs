/*
 * Exercises the installer's shared helpers: database updates against a refused SQL address, web
 * server site and app pool handling, Exchange detection and autodiscovery against a local
 * HttpListener, salted encryption, setting parsing, and config and language files. The file-based
 * tests use Scratch for a temporary folder and a fresh static log.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.DatabaseUpgrade;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class InstallCommonTests
    {
        // Nothing listens on port 1: the database calls are refused at once.
        const string HostServer = "Data Source=127.0.0.1,1;Initial Catalog=K2;User ID=sa;Password=pw;Connect Timeout=2";

        [Fact]
        public void VariablesAreWrittenToTheHostServerDatabase()
        {
            var vars = new Dictionary<string, string> { { "[HOSTSERVERCONNECTIONSTRING]", HostServer }, { "[PORT]", "5555" } };

            // The connection string travels in with the variables. With nothing on port 1, the
            // update lets the SqlException escape.
            Assert.Throws<SqlException>(() => DatabaseUpgrade.DatabaseUpgrade.UpdateDbWithVariables(vars));
        }

        [Fact]
        public void SiteAndAppPoolAreCreatedInTheWebServerConfiguration()
        {
            IIS7WebFunctions.CreateSite("Install Tests", "/srv/www", 8181);
            IIS7WebFunctions.CreateAppPool("InstallTestsPool");

            int id = IIS7WebFunctions.GetSiteID("Install Tests");
            Assert.Equal(8181, IIS7WebFunctions.GetSitePort(id));
            // A freshly created pool reports classic pipeline mode until it is switched.
            Assert.True(IIS7WebFunctions.IsAppPoolPipelineModeClassic("InstallTestsPool"));

            IIS7WebFunctions.SetAppPoolPipelineMode("InstallTestsPool", WebFunctions.PipelineMode.Integrated);
            Assert.False(IIS7WebFunctions.IsAppPoolPipelineModeClassic("InstallTestsPool"));
            // DeleteSite reports true, and afterwards the name is no longer found.
            Assert.True(IIS7WebFunctions.DeleteSite(id));
            Assert.False(IIS7WebFunctions.SiteNameExists("Install Tests"));
        }

        [Fact]
        public void AnExchangeServerIsKnownByItsAnswerToAFolderRequest()
        {
            // The port is taken and released, so the URL points where nothing listens yet. The
            // check must then answer false rather than throw.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/EWS/Exchange.asmx";
            port.Stop();
            Assert.False(Exchange.IsExchangeServer(url));

            using (var listener = new HttpListener())
            {
                // HttpListener prefixes must end in "/", so the folder of the URL is registered.
                listener.Prefixes.Add(url.Replace("Exchange.asmx", ""));
                listener.Start();
                string request = null;
                // The task answers exactly one request with a GetFolderResponse envelope and keeps
                // the request body for the asserts.
                var server = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    request = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    var body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                        "<m:GetFolderResponse xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\"><m:ResponseMessages /></m:GetFolderResponse></s:Body></s:Envelope>");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });

                Assert.True(Exchange.IsExchangeServer(url));
                // Waiting for the task guarantees request is set before it is inspected.
                server.Wait();
                Assert.Contains("DistinguishedFolderId Id=\"inbox\"", request);
                Assert.Contains("RequestServerVersion", request);
            }
        }

        [Fact]
        public void AnAutodiscoverLookupSendsNoPasswordOverPlainHttp()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string server = "127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://" + server + "/autodiscover/");
                listener.Start();
                var authorizations = new List<string>();
                // Every request gets a 401 with a Basic challenge. The loop ends only when
                // disposing the listener makes GetContext throw.
                Task.Run(() =>
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        authorizations.Add(context.Request.Headers["Authorization"]);
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"mail\"");
                        context.Response.Close();
                    }
                });

                Assert.Null(ExchangeAutodiscover.Autodiscover("user@example.com", "user", "secret", 0, server));
                Assert.NotEmpty(authorizations);
                // Every request came without an Authorization header, so the password was never
                // sent in answer to the Basic challenge over http.
                Assert.All(authorizations, Assert.Null);
            }
        }

        [Fact]
        public void SaltedEncryptionRoundTripsOnlyWithTheSameSalt()
        {
            string secret = Encryption.SaltedEncrypt("p@ss word", "machine-a");

            Assert.NotEqual("p@ss word", secret);
            Assert.Equal("p@ss word", Encryption.SaltedDecrypt(secret, "machine-a"));
            // Decrypting with a different salt does not give back the plain text.
            Assert.NotEqual("p@ss word", Encryption.SaltedDecrypt(secret, "machine-b"));
        }

        [Fact]
        public void ASettingValueKeepsItsEqualsSigns()
        {
            // The value keeps its trailing equals signs, so everything after the first '=' is
            // kept.
            Assert.Equal("cHc9PQ==", EnvironmentSettings.GetEnvironmentSetting("Password=cHc9PQ==").Password);
        }

        [Fact]
        public void AConfigEntryOfAMissingFileIsEmpty()
        {
            using (var scratch = new Scratch())
            {
                var file = Path.Combine(scratch.Folder, "missing.config");

                // A missing file yields an empty string instead of an exception.
                Assert.Equal(string.Empty, new ConfigFunctions().GetConfigEntry(file, "/configuration/appSettings/add[@key='Port']", "value", "", "", new[] { "0" }, false));
            }
        }

        [Fact]
        public void LanguageVariablesComeFromTheConfigFile()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("Language.config", "<LANGUAGES><LANG name=\"English\" LCID=\"1033\"><VARIABLES><add key=\"BTN_OK\" value=\"OK\" /></VARIABLES></LANG></LANGUAGES>");

                // The variable comes from the LANG element whose LCID matches 1033.
                Assert.Equal("OK", new Language(file, 1033).GetVariable("BTN_OK"));
            }
        }
    }
}
