using System.Collections.Generic;
using System.IO;
using System.Xml;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class InstallCommonMendTests
    {
        [Fact]
        public void AFinalBatchSeparatorAtTheEndOfTheFileIsNotKeptInTheLastSection()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "SELECT 1\nGO\nSELECT 2\nGO");

            Assert.Equal(new[] { "SELECT 1", "SELECT 2" }, DBQuery.GetScriptSectionsFromFile(file));
            File.Delete(file);
        }

        [Fact]
        public void ARegistryFileWithAnUpperCaseExtensionIsTokenizedBesideItsSource()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "keys.REG"), "[PORT]");
            var node = new XmlDocument();
            node.LoadXml("<registry add=\"keys.REG\" remove=\"remove.REG\" />");

            // regedit is missing here, so the import itself fails after the tokenized copy is written.
            Record.Exception(() => new ComponentRegistry(node.DocumentElement).InstallKey(dir, new Dictionary<string, string> { { "[PORT]", "5555" } }));

            Assert.Equal("[PORT]", File.ReadAllText(Path.Combine(dir, "keys.REG")));
            Assert.Equal("5555", File.ReadAllText(Path.Combine(dir, "keys_tokenized.REG")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AWarningWithoutArgumentsMayContainBraces()
        {
            SC_Trace.WriteWarning("Could not read {5E2D}");

            Assert.Contains("Logged Warning: Could not read {5E2D}", SC_Trace.LoggedWarnings);
        }
    }
}
