/*
 * Checks that a new ViewFlowUrlFieldPart, whose URL parts are still null, can be cloned and keeps
 * both parts null.
 */
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class ViewFlowUrlFieldPartTests
    {
        [Fact]
        public void APartWithoutItsUrlPartsIsCloned()
        {
            var copy = new ViewFlowUrlFieldPart().Clone<ViewFlowUrlFieldPart>();
            Assert.Null(copy.WorkspaceURL);
            Assert.Null(copy.ProcInstID);
        }
    }
}
