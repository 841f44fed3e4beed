/*
 * Shows the closing summary page of an InfoPath wizard, with its text, help index, actions and
 * background chosen by the WizardTypes value passed to the constructor. All of that setup runs in
 * OnSetPluginContext rather than at construction. ConfigureClientEventIsVisible must therefore
 * already be set by then for a Process wizard to pick the matching info bar text. Validation
 * passes when the page is hidden or when no advanced-settings manager is present, and otherwise
 * fails if its ValidateSettings throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.Design.InfoPath;

	using SourceCode.Workflow.Wizards.AdvancedSettings;
	using SourceCode.Workflow.Wizards.InfoPath.Resources;

	/// <summary>
	/// Interaction logic for SummaryPage.xaml
	/// </summary>
	public partial class SummaryPage : WizardPage
	{
		private bool _isInitialized = false;
		private ManageAdvancedSettings _infoPathAdvancedSettings = null;
		/// <summary>
		/// Starts as Client but is replaced by the argument of the only constructor.
		/// </summary>
		private WizardTypes _wizardType = WizardTypes.Client;

		#region --< Constructor(s) >--

		public SummaryPage(WizardTypes wizardType)
		{
			this._wizardType = wizardType;
			InitializeComponent();
		}

		#endregion --</ Constructor(s) >--


		#region --< Properties >--

		public bool ConfigureClientEvent
		{
			get { return chkConfigureClientEvent.IsChecked.Value; }
			set { chkConfigureClientEvent.IsChecked = value; }
		}
		public bool ConfigureClientEventIsVisible
		{
			get 
			{ 
				return (chkConfigureClientEvent.Visibility == Visibility.Visible ? true : false); 
			}
			set 
			{
				if (value)
				{
					chkConfigureClientEvent.Visibility = Visibility.Visible;
				}
				else
				{
					// Hidden, not Collapsed, so the checkbox keeps its layout space when turned
					// off.
					chkConfigureClientEvent.Visibility = Visibility.Hidden;
				}
			}
		}
		#endregion --</ Properties >--


		#region --< Base overrides >--

		/// <summary>
		/// Gets called when the plugin context is set.
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();

			this.Enabled = true;
			_isInitialized = true;

			Common.InitializeResources(this);
			// Fills spActions with the actions listed for this wizard type on a summary page.
			Common.GetActionsStackPanel(spActions, this._wizardType, WizardPageType.Summary, false);

			switch (_wizardType)
			{
				case WizardTypes.Process:
					this.PageHelpIndex = "02009";
					// Read at this moment, so changing the checkbox visibility later does not
					// update the info bar text.
					if (ConfigureClientEventIsVisible)
					{
						this.InfoBarContent = Resource.pageFinish_InfoBarContentProcess;
					}
					else
					{
						this.InfoBarContent = Resource.pageFinish_InfoBarContentGeneric;
					}
					txbSummaryPageMessage.Text = Resource.txbSummaryPageMessageProcess;
					break;

				case WizardTypes.Client:
					this.PageHelpIndex = "12008";
					this.InfoBarContent = Resource.pageSummary_InfoBarContentClient;
					txbSummaryPageMessage.Text = Resource.txbSummaryPageMessageClient;
					break;

				// A Server wizard keeps the default help index, info bar and message, and its
				// checkbox caption is left unchanged as well.
				case WizardTypes.Server:
					break;
			}

			if (_wizardType == WizardTypes.Process)
			{
				chkConfigureClientEvent.Content = Resource.chkConfigureClientEvent;  
			}
			else if (_wizardType == WizardTypes.Client)
			{
				chkConfigureClientEvent.Content = Resource.chkConfigureClientEvent2;  
			}
			InitializeResources();
		}

		/// <summary>
		/// Called when [validate].
		/// </summary>
		/// <returns>True if validation is valid.</returns>
		protected override bool OnValidate()
		{
			try
			{
				// Any unexpected exception is shown to the user and treated as a failed
				// validation.
				return this.ValidatePage();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}
		#endregion --</ Base overrides >--


		#region --< Control event handlers >--

		/// <summary>
		/// Handles the Loaded event of the WizardPage control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Puts initial focus on the configure-client-event checkbox; a failure is shown
				// but does not stop the page from loading.
				this.chkConfigureClientEvent.Focus();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
			}
		}
		#endregion --</ Control event handlers >--


		#region --< Methods >--

		/// <summary>
		/// Validates the page.
		/// </summary>
		/// <returns>True if page is valid.</returns>
		private bool ValidatePage()
		{
			if (!this.Visible) { return true; }

			bool bIsValid = true;
            bool bIsValidInFile = false;

			// The advanced-settings check is the only rule here, so the page result equals its
			// outcome.
			bIsValidInFile = this.ValidateAdvancedSettings();
			if (!bIsValidInFile)
			{
				bIsValid = false;
			}

			return bIsValid;
		}

		/// <summary>
		/// Validate Advanced Site Settings
		/// </summary>
		/// <returns></returns>
		private bool ValidateAdvancedSettings()
		{
			if (_infoPathAdvancedSettings != null)
			{
				try
				{
					// ValidateSettings signals failure by throwing; the exception text is
					// discarded and only false is returned.
					_infoPathAdvancedSettings.ValidateSettings();
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;

		}
		
		/// <summary>
		/// Initializes the resources.
		/// </summary>
		private void InitializeResources()
		{
			// The background is built from the image chosen for this wizard type, converted with
			// the GIF format into a bitmap and painted through an ImageBrush.
			var img = Common.GetImageForWizard(this._wizardType);
			((System.Windows.Controls.Control)this).Background = new ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(img, System.Drawing.Imaging.ImageFormat.Gif));
		}
		#endregion --</ Methods >--
	}
}
