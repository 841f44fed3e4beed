/*
 * Exercises the installer's IIS helpers for application pools, site ports, site URLs and the
 * resource paths read from a web.config. Each test removes what it adds in a finally block and
 * then checks that the removal took effect, so pools and sites don't carry over into other tests.
 * The constructor replaces the static log with a ListLogger, so the helpers' logging goes to
 * memory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using Xunit;

namespace SourceCode.Install.Web.Tests
{
    /// <summary>
    /// The installer's IIS helpers over the IIS stand-in, whose configuration lives in this process.
    /// </summary>
    public class InstallWebTests
    {
        public InstallWebTests()
        {
            Log.ReInstantiate(new ListLogger());
        }

        [Fact]
        public void AnApplicationPoolIsAddedOnceAndRunsAsTheUserSet()
        {
            try
            {
                Assert.True(AppPool.Add("K2 Pool"));
                // Names that differ only by case count as the same pool, so the second Add returns
                // false.
                Assert.False(AppPool.Add("k2 pool"));
                Assert.True(AppPool.SetUserAndPassword("K2 Pool", @"DENALLIX\K2Service", "secret"));
                Assert.Equal(@"DENALLIX\K2Service", AppPool.GetUser("K2 Pool"));
                // Setting a user on a pool that doesn't exist returns false rather than throwing.
                Assert.False(AppPool.SetUserAndPassword("Other Pool", "user", "secret"));
            }
            finally
            {
                AppPool.Remove("K2 Pool");
            }
            Assert.False(AppPool.AppPoolExists("K2 Pool"));
        }

        [Fact]
        public void APortASiteIsBoundToIsTakenEvenWhenNothingListens()
        {
            // Binding to port 0 lets the OS pick an unused port, and stopping the listener
            // releases it, so the site's second binding is the only thing that claims it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var manager = new ServerManager())
            {
                manager.Sites.Add("Portal", "*:443:", AppDomain.CurrentDomain.BaseDirectory, new byte[] { 1 }, "MY").Bindings.Add($"*:{closed}:", new byte[] { 1 }, "MY");
                manager.CommitChanges();
            }
            try
            {
                Assert.Equal(4444, Helper.GetNextAvailableSitePort(443));
                Assert.True(Helper.IsSiteUsingPort(closed));
                // IsPortFree reports the port as taken because a site binds it, even though
                // nothing listens on it.
                Assert.False(PortHelper.IsPortFree("127.0.0.1", closed));
                Assert.Equal($"https://{Environment.MachineName}:{closed}", Helper.GetUrl("Portal", true));
            }
            finally
            {
                Assert.True(Website.Remove("Portal"));
            }
            // Once the site is removed, the same port counts as free again, which shows that the
            // binding alone made it busy.
            Assert.True(PortHelper.IsPortFree("127.0.0.1", closed));
        }

        [Fact]
        public void ResourceFilesAreTheLocationPathsBesideTheWebConfig()
        {
            var webConfig = XDocument.Parse("<configuration><location path=\"Resources.svc\" /><location inheritInChildApplications=\"false\" /></configuration>");
            var site = Path.Combine(Path.GetTempPath(), "site");

            // Only the location element that has a path contributes, joined to the folder holding
            // web.config; the element without a path is skipped.
            Assert.Equal(Path.Combine(site, "Resources.svc"), Helper.GetResourceFilesString(webConfig, Path.Combine(site, "web.config")));
        }
    }
}
