using SourceCode.Workflow.Authoring;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    using DefaultActivity = SourceCode.Workflow.Design.DefaultActivity;
    using ServerEvent = SourceCode.Workflow.Design.ServerEvent;

    /// <summary>
    /// The event wizards write their event into the activity WizardHelper gives them; an activity
    /// holds one client event at most.
    /// </summary>
    public class WorkflowWizardsTests
    {
        [Fact]
        public void EventWizardsTargetTheActivityTheyStartOnWhichTakesOneClientEvent()
        {
            DefaultActivity activity = new DefaultActivity();
            activity.Events.Add(new ServerEvent());

            Assert.Same(activity, WizardHelper.GetEventActivity(activity));
            Assert.Null(WizardHelper.GetEventActivity(new object()));
            Assert.True(WizardHelper.CanClientEventBeAddedToActivity(activity));

            WizardHelper.GetEventActivity(activity).Events.Add(new ClientEvent());
            Assert.False(WizardHelper.CanClientEventBeAddedToActivity(activity));
        }
    }
}
