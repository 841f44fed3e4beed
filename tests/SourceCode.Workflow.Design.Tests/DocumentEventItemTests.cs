/*
 * Builds the run-time configuration of a document event set to upload, with one file taken from a
 * disk folder and one taken from a field, and checks that each source is written to its own
 * configuration entry. Each entry is read as one XML string by joining the text of its field
 * parts.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Documents;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class DocumentEventItemTests
    {
        /// <summary>
        /// Wraps a literal string as a one-part field, the form every text setting of the event
        /// item takes here.
        /// </summary>
        private static K2Field Text(string value) => new K2Field(new ValueTypePart(value));

        [Fact]
        public void AnUploadFromDiskAndFromAnEmptyFieldWritesEachListOfDocumentsOnItsOwn()
        {
            var item = new DocumentEventItem { SelectedAction = Text("Upload") };
            item.UploadFileSystemColl.Add(new UploadFileSystemItem(item, Text("http://sp/"), Text("Docs"), new K2Field(), new K2Field(), Text("a.txt"),
                Text("c:\\in"), Text("a.txt"), false, false, new K2Field(), string.Empty, false, new K2Field(), new K2Field(), string.Empty));
            item.UploadK2FieldColl.Add(new UploadK2FieldItem(item, Text("http://sp/"), Text("Docs"), new K2Field(), new K2Field(), false, new K2Field(), Text("b.txt"),
                false, false, new K2Field(), string.Empty, false, new K2Field(), new K2Field(), string.Empty));

            ((IExtenderConfigProvider)item).PrepareConfigurationForBuild();

            string fromDisk = string.Concat(item.Extender.Configuration["UploadFileSystemDocuments"].Parts.Cast<K2FieldPart>().Select(p => p.Text));
            string fromField = string.Concat(item.Extender.Configuration["UploadK2FieldDocuments"].Parts.Cast<K2FieldPart>().Select(p => p.Text));
            // Exactly one Documents element per entry shows that neither list was written twice or
            // merged into the other.
            Assert.Single(Regex.Matches(fromDisk, "<Documents>").Cast<Match>());
            Assert.Single(Regex.Matches(fromField, "<Documents>").Cast<Match>());
            Assert.DoesNotContain("a.txt", fromField);
            Assert.Contains("b.txt", fromField);
        }
    }
}
