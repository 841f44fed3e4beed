using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The custom control broker (042), loaded through the service broker: it reads a control
    /// package's manifest, and registers the package with the forms server, which this machine
    /// has none of.
    /// </summary>
    public class CustomControlBrokerTests
    {
        static readonly Type BrokerType = typeof(CustomControl.Service);

        static string Package(string entry = "control/manifest.json")
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry(entry).Open(), Encoding.UTF8))
                    writer.Write("{\"name\":\"rating\",\"displayName\":\"Rating\",\"description\":\"Stars from one to five\"}");
                return "<file><name>rating.zip</name><content>" + Convert.ToBase64String(stream.ToArray()) + "</content></file>";
            }
        }

        [Fact]
        public void UploadDraft_ReadsTheManifest()
        {
            var instance = BrokerHost.Describe(BrokerType, new Dictionary<string, string>());
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(BrokerType, instance, "CustomControlManagement", "UploadDraft", doc, new Dictionary<string, string> { ["ZipFile"] = Package() });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            var row = Assert.Single(BrokerHost.Rows(result));
            Assert.Equal("Rating|Stars from one to five", row["DisplayName"] + "|" + row["Description"]);
            Assert.True(File.Exists(Path.Combine((string)row["TempLocation"], "rating.zip")));
        }

        /// <summary>
        /// The installer reads the manifest before it connects to the forms server. (A package
        /// that gets that far fails at the forms server connection, which, under Mono, leaves this
        /// process unfit for the other brokers' tests, so no test goes that far.)
        /// </summary>
        [Fact]
        public void RegisterControl_RefusesAPackageWithoutAManifest()
        {
            var instance = BrokerHost.Describe(BrokerType, new Dictionary<string, string>());
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(BrokerType, instance, "CustomControlManagement", "RegisterControl", doc,
                new Dictionary<string, string> { ["DisplayName"] = "Rating", ["ZipFile"] = Package("control/readme.json") });

            Assert.False(result.Status);
            Assert.Contains("Failed to register custom control: Manifest file not found in the provided zip file.", BrokerHost.Messages(doc));
        }
    }
}
