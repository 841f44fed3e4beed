using System.Linq;
using Microsoft.ManagementConsole;
using SourceCode.Management.SnapIns.CalraRia;
using SourceCode.Management.SnapIns.K2Management;
using SourceCode.Management.SnapIns.K2Management.FormViews;
using Xunit;

namespace SourceCode.Management.SnapIns.Tests
{
    /// <summary>
    /// The package and deployment snap-in as the console starts it: its farm node, and the farm it writes into
    /// and reads back from the console file.
    /// </summary>
    public class K2ManagementSnapInTests
    {
        /// <summary>
        /// Makes the calls the console makes when it saves and opens a console file.
        /// </summary>
        private class ConsoleFile : K2ManagementSnapIn
        {
            public byte[] Save() => OnSaveCustomData(new SyncStatus());
            public void Open(byte[] data) => OnLoadCustomData(new AsyncStatus(), data);
        }

        [Fact]
        public void SnapInKeepsItsFarmInTheConsoleFile()
        {
            var snapIn = new ConsoleFile();
            var farm = Assert.IsType<K2ServerFarm>(snapIn.RootNode);
            Assert.Same(snapIn, farm.SnapIn);
            Assert.Equal(typeof(K2ServerFarmViewForm), farm.ViewDescriptions.Single().ControlType);
            Assert.All(farm.ActionsPaneItems.OfType<Action>(), action => Assert.False(action.Enabled));

            using (var server = new Server("Host=localhost;Port=5259;Integrated=True;IsPrimaryLogin=True;Authenticate=True"))
            {
                farm.DisplayName = "Test farm";
                farm.ServerManager.SetServer(server);
                var reopened = new ConsoleFile();
                reopened.Open(snapIn.Save());

                Assert.Equal("Test farm", reopened.RootNode.DisplayName);
                var read = ((K2ServerFarm)reopened.RootNode).ServerManager.Servers.Single();
                Assert.Equal("localhost", read.Host);
                Assert.Equal(5259u, read.Port);
                read.Dispose();
            }
        }
    }
}
