/*
 * Supplies the page that ActivityDataFieldPropertyWizard adds to its Pages; the activate,
 * deactivate and validate hooks all return true without doing any work, so this page never holds
 * up moving through the wizard.
 */
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.DataFields
{
	/// <summary>
	/// Property page for the data field wizard
	/// </summary>
	public class DataFieldsPropertyPage : WizardPage
	{
		#region Constructor
		public DataFieldsPropertyPage()
		{

		}
		#endregion
        #region Initialize Stuff
        #region OnActivate/DeActivate/Validate

        protected override bool OnActivate()
        {
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            return true;
        }
        #endregion
        #endregion
	}
}
