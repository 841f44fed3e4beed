/*
 * Builds a wizard definition's XML by hand, splicing a saved string table into a saved process and
 * that process into a saved definition, then loads it to check lookup by process name and entry
 * name.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design.Export;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class ExportWizardDefinitionTests
    {
        [Fact]
        public void ASavedDefinitionLoadsBackWithItsProcessesAndTheirStringTables()
        {
            string table = Body(new ExportProcessStringTable("Title", "Orders"));
            string process = Body(new ExportProcess("Orders")).Replace("</ExportProcess>", "<StringTable>" + table + "</StringTable></ExportProcess>");
            string xml = Kprx.Save(new ExportWizardDefinition()).Replace("</WizardDefinition>", "<Process>" + process + "</Process></WizardDefinition>");

            var loaded = Kprx.Load<ExportWizardDefinition>(xml);

            Assert.Equal("Orders", loaded.Process["Orders"].ExportProcessStringTableCollection["Title"].Value);
        }

        private static string Body(PersistableObject item)
        {
            string xml = Kprx.Save(item);
            // Drops the XML declaration so the saved element can be nested inside another
            // document.
            return xml.Substring(xml.IndexOf("?>") + 2);
        }
    }
}
