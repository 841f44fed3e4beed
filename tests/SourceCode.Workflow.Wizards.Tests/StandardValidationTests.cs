using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    public class StandardValidationTests
    {
        [Theory]
        [InlineData("ftp://server/sites/finance")]
        [InlineData("server/sites/finance")]
        [InlineData("")]
        public void IsWebServer_RejectsWhatIsNoHttpUrl_WithTheSharedText(string input)
        {
            string error;
            Assert.False(StandardValidation.IsWebServer(input, out error));
            Assert.Equal("Specify a valid URL that starts with http:// or https://.", error);
        }

        [Theory]
        [InlineData("server.example.local", false)]
        [InlineData("_layouts", true)]
        [InlineData("sites..a", true)]
        [InlineData("fin#ance", true)]
        public void EvaluateSharePointSiteExpression_FlagsNamesSharePointRefuses(string site, bool rejected)
        {
            Assert.Equal(rejected, SharePointValidation.EvaluateSharePointSiteExpression(site));
        }
    }
}
