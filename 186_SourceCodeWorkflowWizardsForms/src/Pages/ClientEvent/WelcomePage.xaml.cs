/*
 * The wizard's opening page, which keeps the advanced-mode checkbox in step with the
 * ClientEventItem's IsAdvanced flag: the checkbox is filled on activation and written back on
 * deactivation. Its Checked and Unchecked handlers set ClientEventWizard.IsAdvancedMode at once,
 * and the background comes from an embedded PNG resource.
 */
using SourceCode.Workflow.Design.Forms;
using SourceCode.Workflow.WizardFramework.Controls;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using SourceCode.Workflow.Wizards.Forms.Interfaces;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
	/// <summary>
	/// Interaction logic for WelcomePage.xaml
	/// </summary>
	public sealed partial class WelcomePage : FormsPage
	{
		#region Construction

		/// <summary>
		/// This constructor is the page's only one and is internal, so the page is built with its
		/// item and wizard.
		/// </summary>
		internal WelcomePage(ClientEventItem dataObject, IFormsWizard formsWizard)
			: base(dataObject, formsWizard)
		{
			this.InitializeComponent();
		}

		#endregion Construction

		#region Protected Methods

		/// <summary>
		/// Stores the checkbox state in the item so the flag is kept once the page is left.
		/// </summary>
		protected override bool OnDeactivate()
		{
			(this.DataObject as ClientEventItem).IsAdvanced = this.chkRunAdvancedMode.IsChecked.Value;
			return base.OnDeactivate();
		}

		protected override bool OnActivate()
		{
			// Setting IsChecked fires Checked or Unchecked when the value changes, so the wizard's
			// IsAdvancedMode follows the stored flag.
			this.chkRunAdvancedMode.IsChecked = (this.DataObject as ClientEventItem).IsAdvanced;
			return base.OnActivate();
		}

		protected override void InitializeResources()
		{
			// The PNG resource is turned into a bitmap and painted as an ImageBrush filling the
			// page background.
			this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(
				SourceCode.Workflow.Wizards.Forms.Resources.Images.SmartForms_Client_Event_Wizard, ImageFormat.Png));
			base.InitializeResources();
		}

		#endregion Protected Methods

		#region Private Methods

		/// <summary>
		/// Changes the wizard mode as soon as the box is ticked, before the page is left.
		/// </summary>
		private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
		{
			(this.Wizard as ClientEventWizard).IsAdvancedMode = true;
		}

		private void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
		{
			(this.Wizard as ClientEventWizard).IsAdvancedMode = false;
		}

		#endregion Private Methods
	}
}
