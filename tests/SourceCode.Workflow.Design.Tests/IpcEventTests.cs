/*
 * Checks that the IPC wizard definition returns the event item's ProcessDesignTime unchanged. The
 * test runs in the shared EnvironmentHost collection.
 */
using SourceCode.Workflow.Design.IPC;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class IpcEventTests
    {
        [Fact]
        public void TheChosenProcessIsGivenAsTheDesignTimeValue()
        {
            var item = new IPC.IPCEventItem { ProcessDesignTime = @"Expenses\Approve" };

            Assert.Equal(@"Expenses\Approve", new IPCWizardDefinition().GetProcessDesignTimeValue(item));
        }
    }
}
