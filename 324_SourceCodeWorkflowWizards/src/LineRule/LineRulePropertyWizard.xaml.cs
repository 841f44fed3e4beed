using System.Windows.Controls;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.LineRule;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.LineRule
{
    using DefaultLine = SourceCode.Workflow.Design.DefaultLine;
    /// <summary>
    /// This PropertyWizard is used to create a workflow line rule by using the SmartFunction rule wizard.
    /// </summary>
    [ConfigurationName("SmartFunction Line Rule Property Wizard")]
    internal class LineRulePropertyWizard : LineWizard
    {
        /// <summary>
        /// The default line which will be added into the process
        /// </summary>
        DefaultLine _defaultLine;

        /// <summary>
        /// Initialises the wizard.
        /// </summary>
        /// <param name="e">The line wizard initialization arguments.</param>
        private void InitializeWizard(LineWizardInitializeArgs e)
        {
            // The argument is cast again even though it is already typed; a call with other args
            // passes null and the dereferences below throw.
            LineWizardInitializeArgs args = e as LineWizardInitializeArgs;

            // A new execution creates the line, adds it to the process, and then gets a page.
            if (this.Status == WizardStatus.New)
            {
                this._defaultLine = new DefaultLine();
                this._defaultLine.StartActivity = args.StartActivity;
                this._defaultLine.FinishActivity = args.FinishActivity;
                this._defaultLine.WizardDefinition = this.Definition;
                (this.ContainerObject as Process).Lines.Add(this._defaultLine);
            }

            // cleanup existing wizard status
            else if (base.Status == WizardStatus.Executed)
            {
                // Re-execution resets the definition to new execution and adds a fresh line,
                // without any page, by returning early.
                this.Definition.Status = WizardStatus.New;
                this._defaultLine = new DefaultLine();
                this._defaultLine.StartActivity = args.StartActivity;
                this._defaultLine.FinishActivity = args.FinishActivity;
                this._defaultLine.WizardDefinition = this.Definition;
                (this.ContainerObject as Process).Lines.Add(this._defaultLine);
                return;
            }

            // Delayed executions reach here with _defaultLine never assigned in this method, so
            // the page may receive null.
            this.Pages.Add(new LineRulePropertyPage(_defaultLine));
        }

        /// <summary>
        /// Initializes for a new wizard execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e as LineWizardInitializeArgs);
        }

        /// <summary>
        /// Initializes for a new delayed execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e as LineWizardInitializeArgs);
        }

        /// <summary>
        /// Initializes for a delayed wizard execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e as LineWizardInitializeArgs);
        }

        /// <summary>
        /// Initializes for a re-execution.
        /// </summary>
        /// <param name="e">The wizard initialization arguments.</param>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e as LineWizardInitializeArgs);
        }

        #region Overrides
         /// <summary>
        ///  Completes this Wizard.
        /// </summary>
        /// <returns> True if complete, false if not.</returns>
        public override bool Complete()
        {
            return base.Complete();
        }

        
        /// <summary>
        /// This function is called when the wizard is used to save changes made by the user.
        /// </summary>
        /// <param name="host">The wimzard host.</param>
        /// <returns>True if OnFinish has completed, otherwise false.</returns>
        protected override bool OnFinish(IWizardHostService host)
        {
            bool result = base.OnFinish(host);

            return result;
        }

        /// <summary>
        /// Called when [cancel].
        /// </summary>
        /// <param name="host">The wizard host.</param>
        /// <returns>True if the OnCancel has completed, otherwise false.</returns>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Determines whether this PropertyWizard can configure instances of parent. If true, this wizard will appear in wizards list.
        /// </summary>
        /// <param name="parent">The containing parent.</param>
        /// <returns>True if the parnt is a process, otherwise false.</returns>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // Only a Process parent makes this wizard appear in the wizards list.
            if (parent is Process)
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
        #endregion
    }
}
