using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class EventPageValidationTests
    {
        [Fact]
        public void Content_field_names_of_the_event_pages_are_checked_as_file_names_and_process_names_fully()
        {
            // Copy document, copy list item and add document reference name a content field
            // (checked as file and folder names); add list item reference checks it as a process name.
            Assert.Equal("/", MVCBaseObject.GetInvalidChars(ValidationTypes.ReservedAndContentFieldProperties, "WD_Doc/1_a"));
            Assert.Equal("?", MVCBaseObject.GetInvalidChars(ValidationTypes.InvalidFilenameCharacters, "Item?_1"));
            Assert.Equal(string.Empty, MVCBaseObject.GetInvalidChars(ValidationTypes.FieldName, "Doc_Ref"));
            Assert.Equal("_", MVCBaseObject.GetInvalidChars(ValidationTypes.Process, "List_Item"));
        }
    }
}
