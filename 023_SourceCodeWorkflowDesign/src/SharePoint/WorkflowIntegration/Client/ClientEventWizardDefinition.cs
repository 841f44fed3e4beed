/*
 * Wizard definition for the client event, shown with ClientEventImage, that carries a
 * WorkflowIntegrationInitilzationArgs set by callers through InitArgs and drops that reference
 * when disposed.
 */
using System;

using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;


namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
	[K2Image(typeof(ClientEventImage))]
	public class ClientEventWizardDefinition : WizardDefinition
	{
		private WorkflowIntegrationInitilzationArgs _initArgs;

		public ClientEventWizardDefinition()
			: base()
		{
		}

		public ClientEventWizardDefinition(WizardElement registeredWizard)
			: base(registeredWizard)
		{
		}

		public WorkflowIntegrationInitilzationArgs InitArgs
		{
			get { return _initArgs; }
			set { _initArgs = value; }
		}		

		#region IDisposable Members
		protected override void Dispose(bool disposing)
		{
			// Clears only the reference; the args object is not disposed here, so whoever created
			// it still owns it.
			_initArgs = null;
			base.Dispose(disposing);
		}
		#endregion

	}
}
