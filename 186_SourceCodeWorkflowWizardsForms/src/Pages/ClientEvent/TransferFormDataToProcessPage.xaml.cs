/*
 * A client-event wizard page whose ParametersControl loads on activation, saves on deactivation
 * and must validate before base validation, each step running before the matching base call.
 */
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.Wizards.Forms.Interfaces;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
	/// <summary>
	/// Interaction logic for TransferFormDataToProcessPage.xaml
	/// </summary>
	public partial class TransferFormDataToProcessPage : ClientEventWizardPageBase
	{
		#region Construction

		public TransferFormDataToProcessPage()
		{
			InitializeComponent();
		}

		internal TransferFormDataToProcessPage(ClientEventItem clientEventItem, IFormsWizard formsWizard)
			: base(clientEventItem, formsWizard)
		{
			InitializeComponent();
		}

		#endregion Construction

		#region Events

		protected override bool OnValidate()
		{
			// If the parameters fail, base.OnValidate is skipped and the page does not pass.
			return ParametersControl.Validate() && base.OnValidate();
		}

		protected override bool OnActivate()
		{
			// Loads before base.OnActivate, so the control holds current data when base activation
			// runs.
			ParametersControl.LoadData();
			return base.OnActivate();
		}

		protected override bool OnDeactivate()
		{
			// Saves before base.OnDeactivate, so edits are written back before the page is left.
			ParametersControl.SaveData();
			return base.OnDeactivate();
		}

		#endregion Events
	}
}
