/*
 * Tests three installer helpers. One checks that a SQL script ending in a batch separator splits
 * into clean sections. One checks that a registry file is tokenized into a sibling copy. One
 * checks that a warning with no arguments keeps its braces. File-based tests work inside a
 * Scratch, whose Folder holds what they write and whose File returns the path it created.
 */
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
            using (var scratch = new Scratch())
            {
                // The script ends in GO with no trailing newline, and the expected result has
                // exactly two sections, with no third empty or "GO" entry.
                var file = scratch.File("script.sql", "SELECT 1\nGO\nSELECT 2\nGO");

                Assert.Equal(new[] { "SELECT 1", "SELECT 2" }, DBQuery.GetScriptSectionsFromFile(file));
            }
        }

        [Fact]
        public void ARegistryFileWithAnUpperCaseExtensionIsTokenizedBesideItsSource()
        {
            using (var scratch = new Scratch())
            {
                string dir = scratch.Folder;
                scratch.File("keys.REG", "[PORT]");
                var node = new XmlDocument();
                node.LoadXml("<registry add=\"keys.REG\" remove=\"remove.REG\" />");

                // regedit is missing here, so the import itself fails after the tokenized copy is written.
                Record.Exception(() => new ComponentRegistry(node.DocumentElement).InstallKey(dir, new Dictionary<string, string> { { "[PORT]", "5555" } }));

                // The source keeps its token, while keys_tokenized.REG, named by putting
                // "_tokenized" before the upper-case extension, has [PORT] replaced by 5555.
                Assert.Equal("[PORT]", File.ReadAllText(Path.Combine(dir, "keys.REG")));
                Assert.Equal("5555", File.ReadAllText(Path.Combine(dir, "keys_tokenized.REG")));
            }
        }

        [Fact]
        public void AWarningWithoutArgumentsMayContainBraces()
        {
            // There are no format arguments, so the braces must reach LoggedWarnings verbatim
            // behind the "Logged Warning: " prefix rather than being read as a placeholder.
            SC_Trace.WriteWarning("Could not read {5E2D}");

            Assert.Contains("Logged Warning: Could not read {5E2D}", SC_Trace.LoggedWarnings);
        }
    }
}
