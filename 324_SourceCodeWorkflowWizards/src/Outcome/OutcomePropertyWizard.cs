/*
 * A property wizard for an event's actions and outcomes. Initialize takes the parent as an Event
 * and adds two pages that share it: the action page first, then the outcome page. Most overrides
 * pass straight through to the base class; only OnCanConfigureInstance has its own rule, which
 * limits the parent type.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Wizards.Outcome;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.Outcome
{
    /// <summary>
    /// The configuration name, plus the resource keys for the display name and description,
    /// identify the wizard; those keys are looked up in the Outcome resource set.
    /// </summary>
    [ConfigurationName("Event Actions and Outcome Property Wizard")]
    [SourceCode.Framework.DisplayName("SourceCode.Workflow.Wizards.Outcome.Resources.Resource", "EventActionsAndOutcomePropertyWizardDisplayName", typeof(OutcomePropertyWizard))]
    [SourceCode.Framework.Description("SourceCode.Workflow.Wizards.Outcome.Resources.Resource", "EventActionsAndOutcomePropertyWizardDescription", typeof(OutcomePropertyWizard))]
    public class OutcomePropertyWizard : PropertyWizard
    {
        private Event _event;
        public OutcomePropertyWizard()
        {
            // The definition is set in the constructor, so it exists before Initialize runs.
            this.Definition = new OutcomePropertyWizardDefinition();
        }

        public override void Initialize(WizardInitializeArgs e)
        {
            // Base initialization completes before the event is read and the pages are added.
            base.Initialize(e);
            _event = e.Parent as Event;

            // The order of the pages sets the navigation order: actions first, then outcomes.
            this.Pages.Add(new ActionPropertyPage(_event));

            this.Pages.Add(new OutcomePropertyPage(_event));
        }

        public override bool Complete()
        {
            return base.Complete();
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);
            return result;
        }

        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only an Activity or an Event parent can be configured; any other object, or null,
            // gives false.
            if (parent is Activity || parent is Event)
            {
                return true;
            }
            return false;
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            return base.OnNavigateToPage(destinationPage, direction);
        }

        protected override bool OnBack(IWizardHostService host)
        {
            return base.OnBack(host);
        }

        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }


    }
}
