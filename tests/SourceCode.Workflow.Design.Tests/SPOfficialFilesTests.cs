/*
 * Checks that an SPOfficialFiles step keeps its record result field through a Kprx save and load,
 * and that cloning its document yields a copy whose path has the same design-time value but is a
 * separate field object.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class SPOfficialFilesTests
    {
        [Fact]
        public void TheRecordResultFieldIsSavedAndTheDocumentPathCloned()
        {
            var files = new SPOfficialFiles { RecordReturnResult = new K2Field(new DataFieldPart("Process", "RecordUrl", DataTypes.String)) };
            files.Document.Path = new K2Field(new ValueTypePart("/sites/hr"));

            Assert.Equal("RecordUrl", Assert.IsType<DataFieldPart>(Assert.Single(Kprx.Load<SPOfficialFiles>(Kprx.Save(files)).RecordReturnResult.Parts)).DataFieldName);
            SPOfficialFile copy = files.Document.Clone<SPOfficialFile>();
            Assert.Equal("/sites/hr", copy.Path.DesignTimeValue);
            Assert.NotSame(files.Document.Path, copy.Path);
        }
    }
}
