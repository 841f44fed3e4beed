/*
 * Property wizard whose Initialize runs the base initialization and then appends one upgrade page,
 * while finishing is passed straight to the base class.
 */
#region Imports

using SourceCode.Framework;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.WizardFramework;

#endregion Imports

namespace SourceCode.Workflow.Wizards.DesignTemplateUpgrade
{
    [SourceCode.Configuration.ConfigurationName("1BFA6D7E-31BA-4407-A5C2-7DD48C626D84")]
    public class DesignTemplateUpgradePropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
    {

        public DesignTemplateUpgradePropertyWizard()
        {
            object dataGridItem = Container;
        }


        #region Property Wizard Implementation

        public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.Initialize(e);

            // The page is added only after base initialization has run with the supplied
            // arguments.
            this.Pages.Add(new Pages.UpgradPage());
        }

        protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
        {
            // The base result is returned unchanged, so this wizard adds no finish behaviour of
            // its own.
            bool retVal = base.OnFinish(host);
            return retVal;
        }

        #endregion Property Wizard Implementation
    }
}
