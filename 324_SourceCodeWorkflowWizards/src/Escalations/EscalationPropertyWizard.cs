/*
 * Configures the escalation property wizard, registered under the "Escalations" configuration name
 * with a display name and description read from the escalation resource file. The constructor
 * installs its definition object. Initialize runs the base setup and then adds one
 * EscalationPropertyPage built from the parent object in the initialize arguments.
 */
namespace SourceCode.Workflow.Wizards.Escalations
{
    #region Using

    using SourceCode.Configuration;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.Escalations;
    using SourceCode.Workflow.VisualDesigners;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Wizards.Escalations.Resources;

    #endregion

    [ConfigurationName("Escalations")]
    [DisplayName("SourceCode.Workflow.Wizards.Escalations.Resources.Resource", "EscalationPropertyWizardDisplayName", typeof(EscalationPropertyWizard))]
    [Description("SourceCode.Workflow.Wizards.Escalations.Resources.Resource", "EscalationPropertyWizardDescription", typeof(EscalationPropertyWizard))]
    public class EscalationPropertyWizard : PropertyWizard
    {
        public EscalationPropertyWizard()
        {
            this.Definition = new EscalationPropertyWizardDefinition();
        }

        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // base.Initialize runs first so the wizard is set up before its page exists. The
            // parent is cast with as, so a parent that is not a PersistableContainerObject reaches
            // the page as null.
            this.Pages.Add(new EscalationPropertyPage(e.Parent as PersistableContainerObject));
        }

        /// <summary>
        /// Only forwards to the base class; this wizard holds no resources of its own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
