/*
 * Checks three helpers used when upgrading an install: carrying a JSON value from an old file into
 * a new one, reading the host server connection string from an old input file, and expanding
 * install path prefixes.
 */
using System.IO;
using System.Xml;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Preservation;
using Xunit;

namespace SourceCode.Install.Package.Tests
{
    public class UpgradeCarryOverTests
    {
        [Fact]
        public void PreservedJsonValueIsWrittenIntoTheNewFileWhereItsPathIsMissing()
        {
            using (var scratch = new Scratch())
            {
                var oldFile = scratch.File("old.json", "{ \"Logging\": { \"Level\": \"Debug\" } }");
                var newFile = scratch.File("new.json", "{ \"Port\": 80 }");
                var node = new XmlDocument();
                node.LoadXml($"<JsonPreservation name='{oldFile}' targetFile='{newFile}'><xpath value='$.Logging.Level' /></JsonPreservation>");
                var preservation = new JsonPreservation();
                // The node gives the old file in name, the new one in targetFile, and each JSON
                // path in an xpath child.
                preservation.Load(node.DocumentElement);

                Assert.True(preservation.Preserve());
                // Restore writes what Preserve read, so it must run second; the new file has no
                // Logging object, yet Level ends up there.
                Assert.True(preservation.Restore());
                Assert.Equal("Debug", (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(newFile)).SelectToken("$.Logging.Level"));
            }
        }

        [Fact]
        public void OldInputFileGivesTheHostServerConnectionStringFromItsValueAttribute()
        {
            using (var scratch = new Scratch())
            {
                var input = scratch.File("input.xml", "<INPUT><VARIABLES><add key='[HOSTSERVERCONNECTIONSTRING]' value='Data Source=db;Initial Catalog=K2' /></VARIABLES></INPUT>");

                Assert.Equal("Data Source=db;Initial Catalog=K2", VariableHelper.GetHostServerConnectionStringFromOldInputFile(input));
            }
        }

        [Fact]
        public void InstallPathPrefixIsExpandedWhateverItsCase()
        {
            using (var scratch = new Scratch())
            {
                // Lower-case [installdir] is replaced by the scratch install folder.
                Assert.Equal(scratch.InstallDir + @"\bin\App.dll", InstallFile.FixPathVariables(@"[installdir]\bin\App.dll"));
                // A path starting with Program Files is rewritten as well, so that folder name no
                // longer appears.
                Assert.DoesNotContain(@"Program Files\", InstallFile.FixPathVariables(@"Program Files\App\App.dll"));
            }
        }
    }
}
