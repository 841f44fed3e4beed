/*
 * Checks that TargetNotFoundException and DefaultEnvironmentFieldNotFoundException store their
 * constructor argument in Data under a fixed key, and that they still keep entries a caller writes
 * there afterwards.
 */
using Xunit;

namespace SourceCode.Deployment.PowerShell.Tests
{
    /// <summary>
    /// Entries a handler adds to the Data of the deployment exceptions stay there.
    /// </summary>
    public class DeploymentExceptionTests
    {
        [Fact]
        public void TargetNotFoundException_KeepsWhatAHandlerAddsToData()
        {
            var e = new TargetNotFoundException("Sales", "urn:Sales");

            // Written after construction, so the assertions show that the added entry and the
            // constructor's entry are kept together.
            e.Data["Attempt"] = 2;

            Assert.Equal(2, e.Data["Attempt"]);
            Assert.Equal("Sales", e.Data["Name"]);
        }

        [Fact]
        public void DefaultEnvironmentFieldNotFoundException_KeepsWhatAHandlerAddsToData()
        {
            var e = new DefaultEnvironmentFieldNotFoundException("Mail Server");

            e.Data["Attempt"] = 2;

            Assert.Equal(2, e.Data["Attempt"]);
            Assert.Equal("Mail Server", e.Data["FieldType"]);
        }
    }
}
