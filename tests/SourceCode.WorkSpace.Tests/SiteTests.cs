using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SourceCode.WorkSpace.Tests
{
    public class SiteTests
    {
        [Fact]
        public void TheSiteServesItsPagesAndRedirectsHelpOnlyWithinTheSite()
        {
            string site = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SiteTests).Assembly.Location), "../../../../../134_SourceCode/site"));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = Process.Start(new ProcessStartInfo("mono", $"\"{typeof(Xsp4.Program).Assembly.Location}\" --root \"{site}\" --port {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            try
            {
                Assert.StartsWith("Listening on", server.StandardOutput.ReadLine());
                string url = $"http://127.0.0.1:{port}/";
                Assert.StartsWith("<result>ok</result>", new WebClient { Proxy = null }.DownloadString(url + "Profile/CredentialPromptAjax.aspx"));

                // A topic the help index lacks goes to the site's help frame; a help address that
                // leaves the site is not followed.
                Assert.Equal("/webframe.html", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpID=7"));
                Assert.Equal("/webframe.html", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpURL=//example.org/x"));
                Assert.Equal("/help/topic.htm", Location(url + "WorkspaceHelp/WorkspaceHelp.aspx?HelpURL=/help/topic.htm"));
            }
            finally
            {
                server.Kill();
            }
        }

        private static string Location(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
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
