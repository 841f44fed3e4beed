/*
 * Checks that the CreateNew flag of a TaskList and of an AssociatedList survives both a Kprx save
 * and load and a Clone, each taken from the original object.
 */
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class TaskListTests
    {
        [Fact]
        public void ListsToBeCreatedStaySoWhenSavedLoadedAndCloned()
        {
            var tasks = new TaskList { CreateNew = true };
            Assert.True(Kprx.Load<TaskList>(Kprx.Save(tasks)).CreateNew);
            Assert.True(tasks.Clone<TaskList>().CreateNew);

            var associated = new AssociatedList { CreateNew = true };
            Assert.True(Kprx.Load<AssociatedList>(Kprx.Save(associated)).CreateNew);
            Assert.True(associated.Clone<AssociatedList>().CreateNew);
        }
    }
}
