/*
 * Checks ConfigFunctions.UpdateConfig, which edits an XML config file on disk. One overload takes
 * the file, an XPath, an attribute, a value, two further strings (empty here), an XmlNodeActions
 * action and an optional flag for creating missing nodes. The other applies a ConfigUpdateSettings
 * entry list in order and returns whether it succeeded. Each test writes a fresh file and reloads
 * it from disk to see the result.
 */
using System.IO;
using System.Xml;
using SourceCode.Install.IO.ConfigFunctions;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class ConfigFunctionsTests
    {
        /// <summary>
        /// Two entries, Port and Old, so a test can change one and check the other is untouched.
        /// </summary>
        const string AppConfig =
            "<configuration>\n  <appSettings>\n    <add key=\"Port\" value=\"5252\" />\n    <add key=\"Old\" value=\"x\" />\n  </appSettings>\n</configuration>";

        static XmlDocument Load(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        [Fact]
        public void UpdateConfigChangesTheAttributeInTheFile()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("app.config", AppConfig);

                // The named attribute on the node the XPath selects gets the new value: Port goes
                // from 5252 to 5555.
                new ConfigFunctions().UpdateConfig(file, "/configuration/appSettings/add[@key='Port']", "value", "5555", "", "", XmlNodeActions.ChangeAttributeValue);

                Assert.Equal("5555", Load(file).SelectSingleNode("//add[@key='Port']/@value").Value);
                Assert.Equal("x", Load(file).SelectSingleNode("//add[@key='Old']/@value").Value);
            }
        }

        [Fact]
        public void MissingNodesAreCreatedWithTheirKeyOrLeftAloneWhenNotToBeCreated()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("app.config", AppConfig);
                var functions = new ConfigFunctions();

                // A relative path is resolved under the root element; with the flag true, the
                // missing add node is created with key Timeout from the predicate and value 30.
                functions.UpdateConfig(file, "appSettings/add[@key='Timeout']", "value", "30", "", "", XmlNodeActions.ChangeAttributeValue, true);
                // With the flag false, the missing connectionStrings path is not created and
                // nothing changes.
                functions.UpdateConfig(file, "connectionStrings/add[@name='Db']", "connectionString", "x", "", "", XmlNodeActions.ChangeAttributeValue, false);

                var doc = Load(file);
                Assert.Equal("30", doc.SelectSingleNode("/configuration/appSettings/add[@key='Timeout']/@value").Value);
                Assert.Null(doc.SelectSingleNode("/configuration/connectionStrings"));
            }
        }

        [Fact]
        public void ActionsRunInOrderOnTheSameNode()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("app.config", AppConfig);
                var entry = new ConfigUpdateEntry("/configuration/appSettings/add[@key='Old']", "key", "", "name", "",
                    new[] { ((int)XmlNodeActions.ChangeAttributeName).ToString() }, false);
                var settings = new ConfigUpdateSettings(file);
                settings.ConfigEntries.Add(entry);
                settings.ConfigEntries.Add(new ConfigUpdateEntry("/configuration/appSettings/add[@key='Port']", "", "", "", "",
                    new[] { ((int)XmlNodeActions.DeleteNode).ToString() }, false));

                // Entries run in the order added: the rename, then the delete of the Port node.
                Assert.True(new ConfigFunctions().UpdateConfig(settings));

                var doc = Load(file);
                // The renamed attribute keeps its value, so the entry is now found by @name.
                Assert.Equal("x", doc.SelectSingleNode("//add[@name='Old']/@value").Value);
                Assert.Null(doc.SelectSingleNode("//add[@key='Port']"));
            }
        }

        [Fact]
        public void DefaultNamespacedFilesAreMatchedAndMissingFilesAreNotCreated()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("web.config", "<configuration xmlns=\"urn:test\"><system.web><compilation debug=\"true\" /></system.web></configuration>");
                var functions = new ConfigFunctions();

                // The file has a default namespace, where an unprefixed XPath 1.0 path matches
                // nothing, yet the update finds the node; the check below needs the t prefix for
                // that reason.
                functions.UpdateConfig(file, "system.web/compilation", "debug", "false", "", "", XmlNodeActions.ChangeAttributeValue, false);

                var ns = new XmlNamespaceManager(new NameTable());
                ns.AddNamespace("t", "urn:test");
                Assert.Equal("false", Load(file).SelectSingleNode("//t:compilation/@debug", ns).Value);
                // A missing file makes the settings overload return false without creating the
                // file.
                Assert.False(functions.UpdateConfig(new ConfigUpdateSettings(Path.Combine(scratch.Folder, "none.config"))));
                Assert.False(File.Exists(Path.Combine(scratch.Folder, "none.config")));
            }
        }

        [Fact]
        public void AbsolutePathsMatchInDefaultNamespacedFiles()
        {
            using (var scratch = new Scratch())
            {
                var file = scratch.File("web.config", "<configuration xmlns=\"urn:test\"><system.web><compilation debug=\"true\" /></system.web></configuration>");

                // An absolute path from the root matches the same way in a file with a default
                // namespace.
                new ConfigFunctions().UpdateConfig(file, "/configuration/system.web/compilation", "debug", "false", "", "", XmlNodeActions.ChangeAttributeValue, false);

                var ns = new XmlNamespaceManager(new NameTable());
                ns.AddNamespace("t", "urn:test");
                Assert.Equal("false", Load(file).SelectSingleNode("//t:compilation/@debug", ns).Value);
            }
        }
    }
}
