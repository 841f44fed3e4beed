/*
 * Round-trips the designer's shape objects through Kprx.Save and Kprx.Load: a user task with its
 * destination rule, sub-process wait settings, reminder options, folio mappings and artifact
 * labels. Each test checks that values set before saving come back with the same concrete types
 * and enum values. Validation is also expected to report a user task that has no actions. A
 * WaitMode left at its default is expected to be missing from the saved text.
 */
using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Shapes;
using Xunit;

namespace SourceCode.Workflow.Authoring.Tests
{
    public class ShapesTests
    {
        [Fact]
        public void AUserTaskStepWithItsDestinationSetsIsValidatedSavedAndLoadedBack()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            var task = new UserTaskEvent { Name = "Approve Task" };
            activity.Events.Add(task);
            // The rule is built from the inside out: a role destination goes into a set, the set
            // into the rule, and the rule onto the activity.
            var rule = new SimpleDestinationRule { DynamicQueues = true };
            var set = new UserTaskDestinationSet { Name = "Managers", Identifier = 1 };
            set.Destinations.Add(new UserTaskDestination { Name = "Finance", Type = DestinationTypes.Role, Value = new K2Field(new ValueTypePart("Finance")) });
            rule.DestinationSets.Add(set);
            activity.DestinationRule = rule;

            // Validation runs on the event itself: a user task with no actions is reported, yet
            // saving still goes ahead.
            var errors = ((IValidationContainer)task).Validate();
            Assert.Contains(errors, e => e.Message == "User task 'Approve Task' has no actions configured.");

            var loaded = Kprx.Load<DefaultActivity>(Kprx.Save(activity));

            Assert.Equal(EventTypes.UserTask, Assert.IsType<UserTaskEvent>(loaded.Events["Approve Task"]).Type);
            var loadedRule = Assert.IsType<SimpleDestinationRule>(loaded.DestinationRule);
            Assert.True(loadedRule.DynamicQueues);
            // After loading, the rule has an AssemblyExtender, though the test never assigns one.
            Assert.IsType<AssemblyExtender>(loadedRule.Extender);
            var destination = loadedRule.DestinationSets.Cast<UserTaskDestinationSet>().Single().Destinations.Cast<UserTaskDestination>().Single();
            Assert.Equal("Finance", destination.Name);
            Assert.Equal(DestinationTypes.Role, destination.Type);
            Assert.Equal("Finance", destination.Value.Text);
        }

        [Fact]
        public void ShapeSettingsKeepTheirValuesAndADefaultWaitModeIsNotWritten()
        {
            var waitForAll = new SubProcessSucceedingRule();
            // The default WaitMode leaves no trace in the saved text, so only a non-default value
            // such as First, checked next, is written and read.
            Assert.DoesNotContain("WaitMode", Kprx.Save(waitForAll));

            var first = Kprx.Load<SubProcessSucceedingRule>(Kprx.Save(new SubProcessSucceedingRule { WaitMode = WaitMode.First }));
            Assert.Equal(WaitMode.First, first.WaitMode);

            var reminder = new ShapeReminderActivityItem { ReminderOption = ReminderOption.Before, DeadlineOption = DeadlineOption.Time, DeadlineType = DeadlineType.ExpireOnDeadline };
            var loaded = Kprx.Load<ShapeReminderActivityItem>(Kprx.Save(reminder));
            Assert.Equal(ReminderOption.Before, loaded.ReminderOption);
            Assert.Equal(DeadlineOption.Time, loaded.DeadlineOption);
            Assert.Equal(DeadlineType.ExpireOnDeadline, loaded.DeadlineType);
        }

        [Fact]
        public void AFolioMappingFromAFieldPartIsLoadedBack()
        {
            var mapping = new FolioFieldMapping { SourceFieldName = new ValueTypePart("Order") };

            var loaded = Kprx.Load<FolioFieldMapping>(Kprx.Save(mapping));

            // The source field keeps its concrete part type, ValueTypePart, not just its text.
            Assert.Equal("Order", Assert.IsType<ValueTypePart>(loaded.SourceFieldName).Text);
        }

        [Fact]
        public void AnArtifactKeepsItsCustomLabelOffset()
        {
            var loaded = Kprx.Load<ShapeArtifactUI>(Kprx.Save(new ShapeArtifactUI { CustomLabelOffset = true }));

            Assert.True(loaded.CustomLabelOffset);
        }
    }
}
