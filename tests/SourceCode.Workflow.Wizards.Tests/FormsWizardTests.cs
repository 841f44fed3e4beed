/*
 * CreateLoadProcessCondition builds a form-level condition holding one Equals filter. The filter
 * compares the host item's CurrentWorkflowActivityName with a Process-sourced expression that
 * carries the activity value and its display text. An empty display text falls back to the value.
 */
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using FormsWizardHelper = SourceCode.Workflow.Wizards.Forms.WizardHelper;
using FilterEquals = SourceCode.Forms.Authoring.Filters.Equals;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The forms wizards' load rule condition: run the step only while the form is opened for the
    /// process activity the wizard configures.
    /// </summary>
    public class FormsWizardTests
    {
        [Fact]
        public void LoadProcessCondition_ComparesCurrentActivityWithTheProcessValue()
        {
            Condition condition = FormsWizardHelper.CreateLoadProcessCondition("Approve", "Approval step");

            // The Location and Name properties mark the condition as a form condition that tests
            // the current activity, and it must hold exactly one expression.
            Assert.Equal("Form", condition.Properties["Location"]);
            Assert.Equal("IsCurrentActivityContextCondition", condition.Properties["Name"]);
            FilterEquals equals = Assert.IsType<FilterEquals>(Assert.Single(condition.Expressions));

            // The left side reads from the host item, that is, the form's running context.
            PropertyExpression source = Assert.IsType<PropertyExpression>(equals.Left);
            Assert.Equal(PropertyExpressionSourceType.HostItemProperty, source.SourceType);
            Assert.Equal("CurrentWorkflowActivityName", source.SourceID);

            PropertyExpression target = Assert.IsType<PropertyExpression>(equals.Right);
            Assert.Equal(PropertyExpressionSourceType.Process, target.SourceType);
            // The value is used as both the SourceID and the SourceName of the right side.
            Assert.Equal("Approve", target.SourceID);
            Assert.Equal("Approve", target.SourceName);
            Assert.Equal("Approval step", target.SourceDisplayName);
        }

        [Fact]
        public void LoadProcessCondition_WithoutDisplayValue_ShowsTheValue()
        {
            // With an empty display value, the display name becomes "Review", the value itself.
            Condition condition = FormsWizardHelper.CreateLoadProcessCondition("Review", "");

            PropertyExpression target = Assert.IsType<PropertyExpression>(((FilterEquals)condition.Expressions[0]).Right);
            Assert.Equal("Review", target.SourceDisplayName);
        }
    }
}
