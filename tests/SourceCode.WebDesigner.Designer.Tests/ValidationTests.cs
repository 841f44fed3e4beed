using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void Field_validation_types_check_against_the_level_they_stand_for()
        {
            // The save dialog checks a name as ProcessName | SoftcoText, a description as
            // ProcessDescription, a category folder as FileFolderNames.
            Assert.Equal("._", MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, "Leave.v2_a"));
            Assert.Equal("&", MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessDescription, "Leave, v2.0 & more"));
            Assert.Equal("/", MVCBaseObject.GetInvalidChars(ValidationTypes.FileFolderNames, "HR/Leave_2"));
            Assert.True(MVCBaseObject.HasValidValue(ValidationTypes.SimpleInput, "Call me, please."));
        }
    }
}
