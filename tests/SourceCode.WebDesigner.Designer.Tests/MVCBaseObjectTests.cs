/*
 * Checks that a property change on an activity with no change listeners still sets its process's
 * dirty flag.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class MVCBaseObjectTests
    {
        [Fact]
        public void A_change_to_an_activity_nobody_listens_to_marks_its_process_dirty()
        {
            Process process = new Process(null, "Default", "proj");
            Activity approve = new Activity(process, 1);
            process.Activities.Add(approve);
            // The flag is cleared after the activity is added, so only the later Description
            // change can set it again.
            process.IsDirty = false;

            approve.Description = "Manager approves the leave";

            Assert.True(process.IsDirty);
        }
    }
}
