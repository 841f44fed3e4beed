/*
 * Checks how the outcome helpers keep the fields an activity's outcomes need: each field is added
 * once, an existing field is reshaped to the requested scope, and the action result field part
 * reads as a list only inside a succeeding rule. A last check covers the locked flag of a cloned
 * outcome.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome.Base;
using Outcomes = SourceCode.Workflow.Design.Outcome.Common;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    public class OutcomeTests
    {
        [Fact]
        public void TheOutcomeFieldsAreAddedOnceAndAnExistingOneTakesTheRequestedScope()
        {
            var activity = new DefaultActivity { Name = "Approve" };
            // A field named Outcome already exists with another scope and with OnDemand set, so
            // the first call must update it rather than add a second one.
            activity.DataFields.Add(new DataField("Outcome", string.Empty) { Scope = FieldScope.Destination, OnDemand = true });

            Outcomes.EnsureThatRequiredDataFieldExists(activity, Outcomes.OutcomeDataField, DataTypes.String, FieldScope.Activity);
            Outcomes.EnsureThatRequiredDataFieldExists(activity, Outcomes.ActionResultDataField, DataTypes.String, FieldScope.Destination);
            // Calling again for the same field still leaves it once, giving two fields in all.
            Outcomes.EnsureThatRequiredDataFieldExists(activity, Outcomes.ActionResultDataField, DataTypes.String, FieldScope.Destination);

            Assert.Equal(2, activity.DataFields.Count);
            DataField outcome = activity.DataFields["Outcome"];
            Assert.Equal(FieldScope.Activity, outcome.Scope);
            Assert.False(outcome.OnDemand);
            DataField result = activity.DataFields["Action Result"];
            Assert.Equal(FieldScope.Destination, result.Scope);
            Assert.True(result.Hidden);
            Assert.Equal(Outcomes.CategoryName, result.Category);

            // The action result is read as a list in a succeeding rule and as one value elsewhere.
            Assert.True(Outcomes.ActionResultDataFieldPart(new DefaultSucceedingRule()).IsList);
            Assert.False(Outcomes.ActionResultDataFieldPart(activity).IsList);
        }

        [Fact]
        public void ALockedOutcomeStaysLockedWhenCloned()
        {
            Assert.True(new OutcomeItem { Name = "Approve", ItemLocked = true }.Clone<OutcomeItem>().ItemLocked);
        }
    }
}
