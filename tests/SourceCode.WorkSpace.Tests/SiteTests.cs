/*
 * Starts the workspace site in a separate web server process, once per test class, and checks its
 * pages and AJAX handlers over HTTP. SiteFixture picks a free port, launches the server under
 * mono, waits for its first output line and publishes Url; Dispose kills the process. SiteTests
 * and the other site test classes receive the fixture through IClassFixture. Many tests point a
 * page at a free loopback port so the connection is refused, then judge from the error text which
 * server and which code path the page used.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    /// <summary>
    /// The workspace site (134_SourceCode/site) under the xsp4 stand-in, as the README starts it.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        private readonly Process _server;

        public SiteFixture()
        {
            // The site folder is found five levels above the test assembly's folder, so the tests
            // depend on the build output staying at that depth.
            string site = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SiteTests).Assembly.Location), "../../../../../134_SourceCode/site"));
            int port = FreePort();
            // mono is given the server assembly's location, the site root and the port. Standard
            // output is redirected so the fixture can read the startup line.
            _server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{site}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // ReadLine blocks until the server prints its first line, so the tests start only
            // after the server reports it is listening; any other first line fails the fixture.
            Assert.StartsWith("Listening on", _server.StandardOutput.ReadLine());
            Url = $"http://127.0.0.1:{port}/";
        }

        public string Url { get; }

        /// <summary>
        /// Starting a listener on port 0 lets the operating system pick an unused port. The port is
        /// read and the listener stopped, so nothing listens on it afterwards. Tests use the result
        /// both as the site's port and as a server address that refuses connections.
        /// </summary>
        public static int FreePort()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill ends the server process at once; it is not asked to stop.
            _server.Kill();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly string url;

        public SiteTests(SiteFixture site)
        {
            url = site.Url;
        }

        [Fact]
        public void TheSiteServesItsPagesAndRedirectsHelpOnlyWithinTheSite()
        {
            Assert.StartsWith("<result>ok</result>", Client().DownloadString(url + "Profile/CredentialPromptAjax.aspx"));

            // A topic the help index lacks goes to the site's help frame; a help address that
            // leaves the site is not followed.
            Assert.Equal("/webframe.html", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpID=7"));
            // A protocol-relative address starting with // would leave the site, so it also goes
            // to the help frame. A path starting with a single / is followed.
            Assert.Equal("/webframe.html", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpURL=//example.org/x"));
            Assert.Equal("/help/topic.htm", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpURL=/help/topic.htm"));
        }

        [Fact]
        public void AFormValueHoldingMarkupReachesTheCredentialPromptHandler()
        {
            // The site turns request validation off (validateRequest="false" in the 2.0 mode), as
            // the credential prompt posts the sign-in failure as XML.
            string answer = Post("Profile/CredentialPromptAjax.aspx", new NameValueCollection { { "xml", "<authException><user>u</user></authException>" } });

            // The answer must not be ASP.NET's request validation error, whose message contains
            // "potentially dangerous".
            Assert.DoesNotContain("potentially dangerous", answer);
        }

        [Fact]
        public void TheDownloadPagesOpenTheWorkspaceMembershipProvider()
        {
            foreach (string page in new[] { "Management/Plugins/K2Server/Pages/PageDownload.aspx", "Management/Plugins/Licensing/Pages/PDFDownload.aspx" })
            {
                // Answer also returns the body of an error response, which carries the exception
                // text checked below.
                string answer = Answer(url + page);

                // No membership user is signed in, so the pages go on to impersonate the request's
                // Windows identity, which Mono does not give.
                Assert.DoesNotContain("Sqlite", answer);
                Assert.Contains("InvalidCastException", answer);
                Assert.Contains("Impersonate", answer);
            }
        }

        [Fact]
        public void TheLandingPagesSendARequestWithoutASessionUserToTheErrorPage()
        {
            // Without a session user the pages' rights cannot be checked, so they are not shown.
            Assert.EndsWith("/Error.aspx", Location(url + "ReportDesigner/ReportLandingPage.aspx"));
            Assert.EndsWith("/Error.aspx", Location(url + "EventBus/CustomEventLandingPage.aspx?eventtype=1"));
        }

        [Fact]
        public void TheGenericErrorPageShowsTheDecodedMessageEncoded()
        {
            // The message reaches the page Base64 encoded and escaped for the URL. The page
            // decodes it and writes it into script HTML-encoded, with the backslash doubled for
            // the JavaScript string.
            string message = Convert.ToBase64String(Encoding.UTF8.GetBytes(@"Error: <b>C:\temp</b>"));

            string answer = Client().DownloadString(url + "GenericError.aspx?ErrorMessage=" + Uri.EscapeDataString(message));

            Assert.Contains(@"innerHTML = 'Error: &lt;b&gt;C:\\temp&lt;/b&gt;'", answer);
            Assert.Contains("innerHTML = 'exError'", answer);
        }

        [Fact]
        public void ThePageDesignerHandlerAnswersTheCategoryListOfAnApplication()
        {
            // An application id that matches nothing still gets a select element in reply.
            string answer = Post("PageDesigner/PageAJAX.aspx", new NameValueCollection { { "Task", "UserPreferenceCategory" }, { "AppValue", Guid.NewGuid().ToString() } });

            Assert.StartsWith("<select", answer);
        }

        [Fact]
        public void TheAddUsersPageSetsItsUserBrowserToTheHostServerItIsGiven()
        {
            string answer = Client().DownloadString(url + "Management/Plugins/K2Server/Pages/AddUsers.aspx?server=host1&port=5555");

            // The query's server and port become attributes of the user browser control, with an
            // empty domain and isRadio false. Group search is offered but role search is not.
            Assert.Contains("<div id=\"Users1\" class=\"userBrowser\" hostServerName=\"host1\" hostServerPort=\"5555\" domain=\"\" isRadio=\"false\"", answer);
            Assert.Contains("id=\"Users1_txtGroup\"", answer);
            Assert.DoesNotContain("Users1_txtRole", answer);
            // &#39; is the HTML-encoded quote around the help topic number.
            Assert.Contains("onclick=\"ShowK2Help(&#39;35812&#39;)\"", answer);
            Assert.Contains("onclick=\"btnDeltaOKSOUM_Click(true)\"", answer);
        }

        [Fact]
        public void TheUserManagersHandlerOpensTheHostServerItIsGiven()
        {
            string answer = Post("Management/Plugins/UserManagers/Pages/PageAJAX.aspx", new NameValueCollection
            {
                { "PageType", "GetDomainData" },
                { "HostServerName", "127.0.0.1" },
                { "HostServerPort", SiteFixture.FreePort().ToString() },
            });

            // The error source after pageexception: is empty, and the message is the refused
            // connection to the given host server.
            Assert.StartsWith("pageexception:~", answer);
            Assert.Contains("Connection refused", answer);
        }

        [Fact]
        public void TheLicenceHandlerAsksTheLicenceManagementServerItIsGiven()
        {
            string answer = Post("Management/Plugins/LicenseAllocated/Pages/PageAJAX.aspx", new NameValueCollection
            {
                { "PageType", "SystemKey" },
                { "HostServerName", "127.0.0.1" },
                { "HostServerPort", SiteFixture.FreePort().ToString() },
            });

            Assert.StartsWith("pageexception:~", answer);
            // The stack trace passes through the hosting client's BaseAPI, which shows the page
            // opened the server it was given.
            Assert.Contains("SourceCode.Hosting.Client.BaseAPI", answer);
        }

        [Fact]
        public void TheServiceTypePageReadsItsTreeNodeAndAsksTheHostServerForAnExistingType()
        {
            // The xdata value is a tree node written as name!value pairs, each ended by '*'.
            string page = url + "Management/Plugins/SmartObjects/Pages/ServiceTypeMgmnt.aspx?Name=t&xdata=";

            // A new service type: the node names only its host server.
            string answer = Client().DownloadString(page + "HostServerName!host1*HostServerPort!5555*");
            Assert.Contains("id=\"HostServerName\" value=\"host1\"", answer);
            Assert.Contains("id=\"Update\" value=\"False\"", answer);

            // An existing one (the node's data in Base64) is read from the host server it names.
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes("HostServerName!127.0.0.1*HostServerPort!" + SiteFixture.FreePort() + "*ServiceTypeGuid!" + Guid.NewGuid() + "*"));
            // The Data parameter carries the same pairs in Base64, adding ServiceTypeGuid, and the
            // page then reads that type from the named server.
            answer = Answer(url + "Management/Plugins/SmartObjects/Pages/ServiceTypeMgmnt.aspx?Name=t&Data=" + Uri.EscapeDataString(data));
            // A socket failure inside GetServiceTypeData shows the page tried to open the server
            // it was given.
            Assert.Contains("SocketException", answer);
            Assert.Contains("ServicesTypesItem.GetServiceTypeData", answer);
        }

        [Fact]
        public void TheSmartObjectsHandlerDeletesAServiceTypeAsItsCaller()
        {
            string answer = Post("Management/Plugins/SmartObjects/Pages/PageAJAX.aspx", new NameValueCollection
            {
                { "svcRequest", "DeleteServiceType" },
                { "HostServerName", "127.0.0.1" },
                { "HostServerPort", SiteFixture.FreePort().ToString() },
                { "ServiceTypeGuid", Guid.NewGuid().ToString() },
            });

            // Under Windows authentication the delete impersonates the caller before it opens the
            // host server, and Mono gives the request no Windows identity.
            Assert.StartsWith("Specified cast is not valid", answer);
        }

        private static WebClient Client()
        {
            return new WebClient { Proxy = null };
        }

        private string Post(string page, NameValueCollection form)
        {
            // The body is decoded as UTF-8. Unlike Answer, an error status here throws
            // WebException and fails the test.
            return Encoding.UTF8.GetString(Client().UploadValues(url + page, form));
        }

        private static string Answer(string address)
        {
            // An error status throws WebException, and the catch reads the error page's body
            // instead, so tests can check the exception text the site wrote. A failure with no
            // response at all, such as a refused connection, still throws.
            try
            {
                return Client().DownloadString(address);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static string Location(string address)
        {
            // Redirects are not followed, so the first response's status and Location are read;
            // anything other than 302 Found fails the assert.
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }
    }
}
