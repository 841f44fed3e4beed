/*
 * Runs the reporting service and claims configuration actions through a one-component package.
 * LoadComponent writes the given action XML into a package file, loads it with PackageFactory and
 * marks the component for install. The reporting tests aim the action at a ReportServerRecorder
 * and check its calls, whose order depends on the children that ListChildren reports.
 */
using System.IO;
using System.Linq;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.VariableStore;
using Xunit;

namespace SourceCode.Install.Package.Tests
{
    public class ReportingAndClaimsTests
    {
        private static Component LoadComponent(Scratch scratch, string actions)
        {
            scratch.File("apps/Package.xml", $@"<Package name='K2' friendlyName='K2' version='1.0'>
  <Actions>{actions}</Actions>
  <Components><Component id='COR' name='Core' /></Components>
</Package>");
            // Single throws unless the folder holds exactly one package with exactly one
            // component.
            var component = PackageFactory.LoadDirectory(Path.Combine(scratch.Folder, "apps")).Single().Components.Single();
            component.ComponentAction = ComponentAction.Install;
            return component;
        }

        [Fact]
        public void ReportingServiceCreatesTheSharedDataSourceAndKeepsTheExistingReportingFolder()
        {
            using (var scratch = new Scratch())
            using (var server = new ReportServerRecorder())
            {
                var component = LoadComponent(scratch, $@"<K2.ReportingService name='Reports'>
      <Targets><Target id='reports' components='COR' HostService='k2host' Port='5555' ReportVirtualDirectory='ReportServer' ReportSiteUrl='{server.Url}'
        K2SiteUrl='https://k2' Extension='SOURCECODE' ParentPath='/' DataSource='K2 Data' AutoAlias='true' WorkspaceConnString='Data Source=127.0.0.1,1;Connect Timeout=1' /></Targets>
    </K2.ReportingService>");

                // No bundled reports under the install folder: nothing is published, so the step fails.
                Assert.False(component.Execute());
                // The default children hold only Reporting: Data Sources is missing, so it is
                // created before the data source, and the second listing finds Reporting, so no
                // folder is created after it.
                Assert.Equal(new[] { "ListChildren", "CreateFolder", "CreateDataSource", "SetDataSourceContents", "ListChildren" }, server.Calls);
                // Bodies line up with Calls: index 1 is CreateFolder, 2 CreateDataSource and 3
                // SetDataSourceContents.
                Assert.Contains("<Folder>Data Sources</Folder>", server.Bodies[1]);
                // The connect string is built from the target's HostService, Port and AutoAlias
                // attributes.
                Assert.Contains("<ConnectString>Server=k2host;Port=5555;AutoAlias=true</ConnectString>", server.Bodies[2]);
                // The data source path is the Data Sources folder followed by the DataSource
                // attribute.
                Assert.Contains("<DataSource>/Data Sources/K2 Data</DataSource>", server.Bodies[3]);
            }
        }

        [Fact]
        public void ReportingServiceCreatesTheSharedDataSourceInAnExistingDataSourcesFolder()
        {
            using (var scratch = new Scratch())
            using (var server = new ReportServerRecorder("<CatalogItem><Name>Data Sources</Name><Path>/Data Sources</Path><TypeName>Folder</TypeName></CatalogItem>"))
            {
                var component = LoadComponent(scratch, $@"<K2.ReportingService name='Reports'>
      <Targets><Target id='reports' components='COR' HostService='k2host' Port='5555' ReportVirtualDirectory='ReportServer' ReportSiteUrl='{server.Url}'
        K2SiteUrl='https://k2' Extension='SOURCECODE' ParentPath='/' DataSource='K2 Data' AutoAlias='true' WorkspaceConnString='Data Source=127.0.0.1,1;Connect Timeout=1' /></Targets>
    </K2.ReportingService>");

                Assert.False(component.Execute());
                // Here Data Sources is listed, so nothing is created first; the listing has no
                // Reporting folder, so CreateFolder comes last.
                Assert.Equal(new[] { "ListChildren", "CreateDataSource", "SetDataSourceContents", "ListChildren", "CreateFolder" }, server.Calls);
            }
        }

        [Fact]
        public void ClaimsConfigurationSetsTheIdentityUrlsAndStopsAtTheHostServerDatabase()
        {
            using (var scratch = new Scratch())
            {
                Store.SetVariable("[K2SITEURL]", "http://k2.local/");
                Store.SetVariable("[PRESERVE_CLAIMS_WS]", "false");
                // The host server connection string points at port 1 with a one-second timeout, so
                // the database step fails quickly.
                Store.SetVariable("[HOSTSERVERCONNECTIONSTRING]", "Data Source=127.0.0.1,1;Initial Catalog=K2;Connect Timeout=1");
                var component = LoadComponent(scratch, @"<K2.DoClaimsConfig name='Claims'>
      <Targets><Target id='claims' components='COR' ClaimsType='General' /></Targets>
    </K2.DoClaimsConfig>");

                Assert.False(component.Execute());
                // The identity URL is the site URL without its trailing slash, and it is set
                // before the database step fails.
                Assert.Equal("http://k2.local", Store.GetVariable("[IDENTITY_WS]"));
                // The failure is logged with the SqlException and makes Execute return false.
                Assert.Contains(scratch.Logger.LogList, l => l.Contains("Could not do claims injections") && l.Contains("SqlException"));
            }
        }
    }
}
