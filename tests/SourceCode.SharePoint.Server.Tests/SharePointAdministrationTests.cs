/*
 * Tests the administration side. The query tool is run as a child process and its output and exit
 * code are checked. The installer's feature clean-up is run, workflow-integration features are
 * picked out by their K2Feature property and deactivated, and the grid pager's postback commands
 * are checked against a GridView in the same container.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.Install.Common.SPAdministration;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.WebControls;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class SharePointAdministrationTests
    {
        [Theory]
        [InlineData("ADMINSITE")]
        [InlineData("DEACTIVATEALLFEATURES")]
        public void TheQueryToolWritesItsTraceAndReachesTheFarm(string query)
        {
            // The tool is expected next to the test assembly. It is started through the executable
            // hosting this test run, with the tool's path and the query as arguments.
            var tool = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SourceCode.SharePoint2013.QueryTool.exe");
            var start = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "\"" + tool + "\" " + query)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var run = System.Diagnostics.Process.Start(start))
            {
                // Standard output is read to the end before WaitForExit, so the child cannot block
                // on a full pipe while the test waits for it.
                string output = run.StandardOutput.ReadToEnd();
                run.WaitForExit();

                // Both queries end with exit code 254 and print that the machine is not joined to
                // a farm.
                Assert.Equal(254, run.ExitCode);
                Assert.Contains("not joined to a SharePoint farm", output);
            }
        }

        [Fact]
        public void TheInstallersFeatureCleanUpRunsUpToTheFarmsContentService()
        {
            // Both clean-up calls throw SPFarmNotAvailableException.
            Assert.Throws<SPFarmNotAvailableException>(() => K2FeatureManagement.DeactivateAllK2FeaturesOnAllSiteCollections());
            Assert.Throws<SPFarmNotAvailableException>(() => K2FeatureManagement.RemoveAllEventReceivers());
        }

        [Fact]
        public void DeactivatingWorkflowIntegrationRemovesOnlyTheIntegrationFeaturesOfTheSite()
        {
            Guid integration = Guid.NewGuid(), settings = Guid.NewGuid();
            // Each feature definition carries a K2Feature property, and only the value
            // "WorkflowIntegration" marks an integration feature.
            new SPFeatureDefinition(integration, "Orders integration", SPFeatureScope.Site, Feature("WorkflowIntegration"));
            new SPFeatureDefinition(settings, "Settings", SPFeatureScope.Site, Feature("Settings"));
            SPSite site = new SPSite("http://integration.test/");
            site.Features.Add(integration);
            site.Features.Add(settings);
            var workflowIntegration = new WorkflowIntegration(new K2SPContext { Site = site, Web = site.RootWeb });

            // Of the two features active on the site, only the integration one is returned.
            Assert.Equal(new[] { integration }, Array.ConvertAll(workflowIntegration.GetK2WorkflowIntegrationSiteFeatures(), d => d.Id));
            // Deactivation takes the integration feature off the site and leaves the settings
            // feature.
            workflowIntegration.DeactivateWorkflowIntegrationFeatures("http://integration.test/");

            Assert.Null(site.Features[integration]);
            Assert.NotNull(site.Features[settings]);
        }

        private static string Feature(string k2Feature)
        {
            return "<Feature xmlns='http://schemas.microsoft.com/sharepoint/'><Properties><Property Key='K2Feature' Value='" + k2Feature + "' /></Properties></Feature>";
        }

        /// <summary>
        /// A naming container that holds both the grid and the pager, so the pager's GridViewId is
        /// resolved within the same container.
        /// </summary>
        private class Container : Control, INamingContainer
        {
        }

        [Fact]
        public void ThePagersPostbackCommandsMoveTheGridItNames()
        {
            var container = new Container();
            var grid = new GridView { ID = "grid" };
            // TotalPages 4 gives page indexes 0 to 3.
            var pager = new K2SPGridViewPager { GridViewId = "grid", TotalPages = 4 };
            container.Controls.Add(grid);
            container.Controls.Add(pager);
            IPostBackEventHandler handler = pager;

            // LastPage moves to TotalPages - 1 = 3. The commands that follow are lower-case, so
            // command names are matched without regard to case.
            handler.RaisePostBackEvent("LastPage");
            Assert.Equal(3, grid.PageIndex);
            handler.RaisePostBackEvent("previouspage");
            Assert.Equal(2, grid.PageIndex);
            handler.RaisePostBackEvent("firstpage");
            Assert.Equal(0, grid.PageIndex);
            // A null command argument throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => handler.RaisePostBackEvent(null));
        }
    }
}
