/*
 * Tests deleting an activity from a small graph built by the Add helper, which puts each activity
 * and the line leading into it straight onto the process collections.
 */
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    public class ActivityTests
    {
        static Activity Add(Process process, Activity from, long level, string name)
        {
            Activity activity = new Activity(process, level);
            activity.Name = activity.DisplayName = name;
            process.Activities.Add(activity);
            process.Lines.Add(new Line(from, activity));
            return activity;
        }

        [Fact]
        public void Deleting_an_activity_drops_the_back_lines_that_led_into_it()
        {
            Process process = new Process(null, "Default", "proj");
            Activity start = new Activity(process, 0);
            process.Activities.Add(start);
            Activity approve = Add(process, start, 1, "Approve");
            Activity review = Add(process, start, 1, "Review");
            Activity rework = Add(process, review, 2, "Rework");
            // The back line runs from rework, a child of review, up to approve, so it is neither
            // approve's line from start nor part of approve's own branch.
            Line back = new Line(rework, approve);
            process.Lines.Add(back);

            approve.Delete(false);

            Assert.DoesNotContain(approve, process.Activities);
            Assert.DoesNotContain(back, process.Lines);
            // Deletion must clear the back line from rework's own Lines as well as from the
            // process, so the activity at the line's other end holds no stale reference.
            Assert.Empty(rework.Lines);
        }
    }
}
