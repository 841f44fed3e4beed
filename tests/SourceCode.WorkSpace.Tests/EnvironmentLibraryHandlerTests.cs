/*
 * Drives the environment library plug-in's AJAX page on the site started by SiteFixture. Each test
 * posts a form whose PageType selects what the page does, and Post adds SecurityLabel to every
 * form and returns the answer as text. The answers are HTML fragments, or, when the page cannot
 * reach a server, text starting with pageexception: followed by the failure's source, message and
 * stack trace. Requests that need a server point at a free loopback port, so the connection is
 * refused and the trace shows which code made it.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    /// <summary>
    /// The environment library plug-in's AJAX handler (Management/Plugins/EnvironmentLibrary/Pages/PageAJAX.aspx)
    /// as the site serves it.
    /// </summary>
    public class EnvironmentLibraryHandlerTests : IClassFixture<SiteFixture>
    {
        private readonly string url;

        public EnvironmentLibraryHandlerTests(SiteFixture site)
        {
            // The page address is fixed for the class; each test posts to it with a different
            // PageType.
            url = site.Url + "Management/Plugins/EnvironmentLibrary/Pages/PageAJAX.aspx";
        }

        [Fact]
        public void AServerAddedToThePlugInIsListedUntilItIsDeleted()
        {
            string name = "envlib-test-server";
            // The page keeps the added server between requests and answers with its server list in
            // HTML, in which this server is the first row, index 0.
            string answer = Post(new NameValueCollection
            {
                { "PageType", "AddEditServer" }, { "Editing", "false" }, { "ServerName", name }, { "ServerPort", "5555" },
                { "ConnString", "Host=h;Port=5555" }, { "Domain", "D" }, { "HostServerName", "h" }, { "HostServerPort", "5556" },
            });
            Assert.Contains("<div id=\"serverName_0\">" + name + "</div>", answer);
            // The connection string comes back with a space after each semicolon.
            Assert.Contains("<div id=\"connString_0\">Host=h; Port=5555</div>", answer);
            Assert.Contains("<div id=\"hostPort0\">5556</div>", answer);

            // Deleting by name answers with the remaining table, which no longer holds the server.
            answer = Post(new NameValueCollection { { "PageType", "DeleteServer" }, { "ServerName", name } });
            Assert.StartsWith("<table", answer);
            Assert.DoesNotContain(name, answer);
        }

        [Fact]
        public void ThePlugInTypesAreReadFromTheEnvironmentSettingsServerOfTheRequest()
        {
            string answer = Post(new NameValueCollection
            {
                { "PageType", "GetPluginData" }, { "ServerName", "127.0.0.1" }, { "ServerPort", SiteFixture.FreePort().ToString() },
            });

            // The port comes from FreePort, so nothing listens there. The failure's source is the
            // environment settings client, which shows the plug-in types are read from the server
            // named in the request.
            Assert.StartsWith("pageexception:SourceCode.EnvironmentSettings.Client~Connection refused", answer);
            Assert.Contains("EnvironmentLibraryServerData.GetEnvironmentLibraryManager", answer);
        }

        [Fact]
        public void AnObjectsPermissionsAreAskedOfTheHostServerOfTheRequest()
        {
            string answer = Post(new NameValueCollection
            {
                { "PageType", "GetObjectActionData" }, { "ObjectId", "t1" }, { "ServerName", "127.0.0.1" }, { "ServerPort", SiteFixture.FreePort().ToString() },
            });

            // Here the failure's source is System, and it is raised in the constructor of
            // EnvironmentLibraryManagementServer.
            Assert.StartsWith("pageexception:System~Connection refused", answer);
            Assert.Contains("EnvironmentLibraryManagementServer..ctor", answer);
        }

        [Fact]
        public void TheUsersToAddAreListedOnceEach()
        {
            string answer = Post(new NameValueCollection
            {
                { "PageType", "AddUsers" }, { "UsersList", "K2:D\\bob\u263AUser;K2:Sales\u263AGroup;K2:D\\bob\u263AUser" },
            });

            Assert.Contains("<div id=\"userNameExist_0\">K2:D\\bob</div>", answer);
            Assert.Contains("<div id=\"TypeExist_1\">Group</div>", answer);
            Assert.DoesNotContain("userNameExist_2", answer);
        }

        [Fact]
        public void TheExistingUsersAreAnsweredWhenTheHandlerIsAskedToShowThem()
        {
            string answer = Post(new NameValueCollection
            {
                { "PageType", "ShowExistingUsers" }, { "UsersList", "D\\bob\u263AUser;" },
            });

            Assert.Contains("<div id=\"userNameExist_0\">D\\bob</div>", answer);
        }

        private string Post(NameValueCollection form)
        {
            form.Add("SecurityLabel", "K2");
            // With Proxy set to null, requests go directly to the local site.
            return Encoding.UTF8.GetString(new WebClient { Proxy = null }.UploadValues(url, form));
        }
    }
}
