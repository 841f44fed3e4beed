/*
 * Wizard definition for process-level workflow integration, shown with ProcessClientEventImage. It
 * adds nothing to WizardDefinition.
 */
using SourceCode.Framework;

using SourceCode.Workflow.Authoring;


using SourceCode.Workflow.Design.SharePoint;

using System.Windows.Controls;

using SourceCode.Framework.Design;


using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process
{
	[K2Image(typeof(ProcessClientEventImage))]
	public class WFIntegrationWizardDefinition : WizardDefinition
	{
		#region Constructors
		public WFIntegrationWizardDefinition()
			: base()
		{

		}

		/// <summary>
		/// Hands the registered wizard element to the base without changes.
		/// </summary>
		public WFIntegrationWizardDefinition(WizardElement registeredWizard)
			: base(registeredWizard)
		{

		}
		#endregion
	}
}
