/*
 * Property wizard definition for the client event, shown with ClientEventImage; both constructors
 * only forward to the PropertyWizardDefinition base.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.Authoring;
namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
	[K2Image(typeof(ClientEventImage))]
	public class ClientEventPropertyWizardDefintion : PropertyWizardDefinition
	{
		public ClientEventPropertyWizardDefintion()
			: base()
		{

		}

		/// <summary>
		/// Takes a registered PropertyWizardElement and hands it to the base unchanged.
		/// </summary>
		public ClientEventPropertyWizardDefintion(PropertyWizardElement registeredPropertyWizard)
			: base(registeredPropertyWizard)
		{

		}
	}
}
