/*
 * Tests feature receivers and the global-resources timer job. Each test uses a web application
 * whose Default zone points at a fresh folder under a temp root owned by the test instance. The
 * SafeControls receiver only schedules a job. The test runs that job to see web.config change,
 * then deactivates the feature and runs the job that takes its place. The settings receiver is
 * activated twice to show that it adds its item only once. Dispose deletes the temp root
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class FeatureReceiverTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test its own folder
        /// tree.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "spserver-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Directory.Delete throws on a missing path, so the check runs first. The recursive
            // flag removes the zone folders and the hive too.
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        SPWebApplication WebApplication(string name)
        {
            string zone = Directory.CreateDirectory(Path.Combine(_root, name)).FullName;
            SPWebApplication app = new SPWebApplication(name, new Uri("http://" + name + ".test/"));
            app.IisSettings[SPUrlZone.Default] = new SPIisSettings(new DirectoryInfo(zone));
            return app;
        }

        [Fact]
        public void SafeControlsFeatureSchedulesAJobThatEditsEveryZonesWebConfig()
        {
            SPWebApplication app = WebApplication("safecontrols");
            string webConfig = Path.Combine(app.IisSettings[SPUrlZone.Default].Path.FullName, "web.config");
            // A minimal web.config: the SafeControls section is declared but empty, so every
            // SafeControl found later was added by the job.
            File.WriteAllText(webConfig, "<configuration><configSections><sectionGroup name=\"SharePoint\"><section name=\"SafeControls\" type=\"System.Configuration.IgnoreSectionHandler\" /></sectionGroup></configSections><SharePoint><SafeControls /></SharePoint></configuration>");
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties(new SPFeature(new SPFeatureDefinition(Guid.NewGuid(), "SafeControls", SPFeatureScope.WebApplication), app));

            new SourceCode.SharePoint.SafeControls.FeatureReceiver().FeatureActivated(properties);
            // Activation edits nothing itself. It leaves exactly one job, and the file only
            // changes when that job runs.
            SPJobDefinition job = Assert.Single(app.JobDefinitions);
            job.Execute(Guid.Empty);

            XmlDocument config = new XmlDocument();
            config.Load(webConfig);
            // The job adds one SafeControl for each of the two namespaces, in this order.
            Assert.Equal(new[] { "SourceCode.SharePoint.ApplicationPages", "SourceCode.SharePoint.ApplicationPages.WebControls" },
                config.SelectNodes("//SafeControl").Cast<XmlElement>().Select(e => e.GetAttribute("Namespace")).ToArray());

            new SourceCode.SharePoint.SafeControls.FeatureReceiver().FeatureDeactivating(properties);
            // Deactivation replaces the first job with a new one rather than adding a second.
            Assert.NotSame(job, Assert.Single(app.JobDefinitions));
            app.JobDefinitions[0].Execute(Guid.Empty);

            config.Load(webConfig);
            // The removal job takes out every SafeControl the first job added.
            Assert.Empty(config.SelectNodes("//SafeControl"));
        }

        [Fact]
        public void SettingsFeatureCreatesTheHiddenSettingsListOnce()
        {
            WebApplication("settings");
            SPSite site = new SPSite("http://settings.test/");
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties(new SPFeature(new SPFeatureDefinition(InternalNames.Features.K2SettingsFeatureId, "Settings", SPFeatureScope.Site), site));

            new K2SettingsFeatureReceiver().FeatureActivated(properties);
            // A second activation must not add a second settings item or fail because the list
            // already exists.
            new K2SettingsFeatureReceiver().FeatureActivated(properties);

            SPList list = site.RootWeb.Lists[InternalNames.K2InternalListTitle];
            Assert.True(list.Hidden);
            SPListItem item = Assert.Single(list.Items.Cast<SPListItem>());
            // The single item holds the ProcessPortal setting IsProcessPortalWeb, with the text
            // value "FALSE".
            Assert.Equal(new object[] { "ProcessPortal", "IsProcessPortalWeb", "FALSE" }, new[] { item["Title"], item["Key"], item["Value"] });
            // AllowUnsafeUpdates is back to false after activation.
            Assert.False(site.RootWeb.AllowUnsafeUpdates);
        }

        [Fact]
        public void DeployGlobalResourcesCopiesTheResourceFilesIntoEveryZoneWhenTheFarmCannotApplyThem()
        {
            SPWebApplication app = WebApplication("resources");
            new SPSite("http://resources.test/");
            // Builds a hive with a CONFIG\Resources folder holding the resource file that the job
            // copies.
            string hive = Directory.CreateDirectory(Path.Combine(_root, "hive", "CONFIG", "Resources")).FullName;
            File.WriteAllText(Path.Combine(hive, "k2wss.resx"), "<root />");
            string globalResources = Directory.CreateDirectory(Path.Combine(app.IisSettings[SPUrlZone.Default].Path.FullName, "App_GlobalResources")).FullName;
            // SHAREPOINT_SETUP_PATH points the job at this hive. The finally block clears it again
            // so later tests in the same process do not see it.
            Environment.SetEnvironmentVariable("SHAREPOINT_SETUP_PATH", Path.Combine(_root, "hive"));
            try
            {
                // With ExecutionType.Add the file is copied into each zone's App_GlobalResources
                // folder.
                new DeployGlobalResources("deploy", app, false, new[] { "k2wss.resx" }, ExecutionType.Add, default).Execute(Guid.Empty);
                Assert.True(File.Exists(Path.Combine(globalResources, "k2wss.resx")));

                // Running the job again with ExecutionType.Remove deletes the copied file.
                new DeployGlobalResources("remove", app, false, new[] { "k2wss.resx" }, ExecutionType.Remove, default).Execute(Guid.Empty);
                Assert.False(File.Exists(Path.Combine(globalResources, "k2wss.resx")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SHAREPOINT_SETUP_PATH", null);
            }
        }
    }
}
