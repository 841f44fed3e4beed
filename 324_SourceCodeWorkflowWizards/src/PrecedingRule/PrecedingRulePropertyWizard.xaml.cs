using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.PrecedingRule
{
    /// <summary>
    /// This PropertyWizard is used to create a workflow preceding rule by using the SmartFunction rule wizard.
    /// </summary>
    [ConfigurationName("EA29B88E-4DA1-463a-8A52-DCC1A745BC53")]
    internal class PrecedingRulePropertyWizard : Workflow.WizardFramework.Wizard
    {
        /// <summary>
        /// The activity whose preceding rule is configured
        /// </summary>
        private Activity _activity;

        /// <summary>
        /// Initializes the wizard.
        /// </summary>
        /// <param name="e">The wzard initialization arguments.</param>
        private void InitializeWizard(WizardInitializeArgs e)
        {
            // A parent that is not an Activity leaves this null and the page constructor throws
            // when it reads PrecedingRule.
            _activity = e.Parent as Activity;
            // Every initialization path adds a fresh page, so each run shows exactly one page for
            // this activity.
            this.Pages.Add(new PrecedingRulePropertyPage(_activity));
        }

        /// <summary>
        /// Initializes for a new wizard execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for a new delayed execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for a delayed execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Initializes for a re-execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Completes this Wizard.
        /// </summary>
        /// <returns>True if complete, otherwise false.</returns>
        public override bool Complete()
        {
            return base.Complete();
        }

        /// <summary>
        /// Called when [finish].
        /// </summary>
        /// <returns>True if OnFinish succeeds, otherwise false.</returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);

            return result;
        }

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <returns>True if OnCancel succeeds, otherwise false.</returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Determines if this wizard can configure instance of the specified parent.
        /// </summary>
        /// <returns>True if the parent is an activity, otherwise false.</returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only an Activity parent lets this wizard appear among those that can configure an
            // instance.
            if (parent is Activity)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The serialization container.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The serialization container.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }
    }
}
