/*
 * A client-event wizard page that sets the forms context from the host's service provider before
 * loading ParametersControl. It saves the parameters when left and checks them before base
 * validation.
 */
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;
using SourceCode.Workflow.Plugins.Forms.Environment;
using System.Windows.Controls;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
	/// <summary>
	/// Interaction logic for TransferProcessDataToFormPage.xaml
	/// </summary>
	public partial class TransferProcessDataToFormPage : ClientEventWizardPageBase
	{
		#region Construction

		public TransferProcessDataToFormPage()
		{
			InitializeComponent();
		}

		internal TransferProcessDataToFormPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
			: base(clientEventItem, formsWizard)
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Events

		protected override bool OnValidate()
		{
			return ParametersControl.Validate() && base.OnValidate();
		}

		protected override bool OnActivate()
		{
			// Sets the context to FormsContextEnum.All at FormsWizard.InitialTreePath, using the
			// host's service provider. It runs before LoadData, so the context is already set when
			// the control loads.
			WizardHelper.SetContext(
					this.Wizard.Host.ServiceProvider,
					FormsContextEnum.All,
					FormsWizard.InitialTreePath
				);
			ParametersControl.LoadData();
			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			// Saves before base deactivation; OnValidate likewise checks the control first and
			// skips base validation on failure.
			ParametersControl.SaveData();
			return base.OnDeactivate();
		}

		#endregion
	}
}
