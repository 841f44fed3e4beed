using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class FormsProjectPathTests
    {
        [Fact]
        public void Process_path_blanks_the_characters_a_project_path_may_not_hold()
        {
            // The forms plug-in names a process Project\Name: the project part is checked as a
            // path and each invalid character becomes a space (General.GetProcessFQN).
            string project = "HR/Leave, 2024";
            Assert.Equal(@"HR Leave  2024\Request", General.GetCleanName(MVCBaseObject.GetInvalidChars(ValidationTypes.Path, project), project) + @"\Request");
        }
    }
}
