/*
 * First page of the export wizard, where the user chooses normal or advanced mode. On
 * initialization it applies localized strings through a lazily created resource manager, sets a
 * background image and hooks the advanced-mode check box. The box's Checked and Unchecked events
 * switch the wizard's mode at once. Activation ticks the box when the wizard is already advanced,
 * and validation copies the box into the export wizard's data and sets the mode again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.Export;
using System.Globalization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.Mail.Resources;

namespace SourceCode.Workflow.Wizards.Export
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
	public partial class WelcomePage : WizardPage
    {
		/// <summary>
		/// The owning wizard, given to the constructor, whose WizardData receives the chosen mode
		/// during validation.
		/// </summary>
		private ExportWizard _exportWizard;
		private ResManager _resMngr;
		public ResManager ResMngr
		{
			get
			{
				// Created on first use from the export wizard's resource name, then reused for the
				// page's lifetime.
				if (_resMngr == null)
				{
					_resMngr = new ResManager(ExportWizard.ResourceString);
				}
				return _resMngr;
			}
		}

		public CultureInfo CI
		{
			get
			{
				return CultureInfo.CurrentUICulture;
			}
		}

        public WelcomePage(ExportWizard ExportWizard)
        {
			_exportWizard = ExportWizard;
            InitializeComponent();
            this.PageHelpIndex = "30001";
        }

        protected override void OnInitialized(EventArgs e)
        {
			base.OnInitialized(e);

			ResMngr.InitializeResources((WizardPage)this);
			this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.DeploymentWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
			chkRunAdvancedMode.Checked += this.chkRunAdvancedMode_Checked;
			chkRunAdvancedMode.Unchecked += this.chkRunAdvancedMode_UnChecked;
        }

		protected override bool OnActivate()
		{
			// Only the advanced case is pushed to the check box; in other modes the box keeps its
			// current state.
			if (Wizard.WizardMode == WizardModes.Advanced)
				this.chkRunAdvancedMode.IsChecked = true;

			return true;
		}

		protected override bool OnDeactivate()
		{
			return true;
		}

		protected override bool OnValidate()
		{
			_exportWizard.WizardData.AdvancedMode = (bool)chkRunAdvancedMode.IsChecked;
			if (Wizard != null)
			{
				// Setting the mode again keeps the wizard in step with the box even when no
				// Checked or Unchecked event fired after activation.
				if (chkRunAdvancedMode.IsChecked == true)
				{
					Wizard.SetWizardMode(WizardModes.Advanced);
				}
				else
				{
					Wizard.SetWizardMode(WizardModes.Normal);
				}
			}
			return true;
		}

		private void chkRunAdvancedMode_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Wizard.SetWizardMode(WizardModes.Advanced);
		}

		private void chkRunAdvancedMode_UnChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Wizard.SetWizardMode(WizardModes.Normal);
		}

		/// <summary>
		/// Shows a message dialog displaying warnings or information.
		/// </summary>
		private void ShowMessage(string title, string message)
		{
			SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle,
				ModalWindowIconTypes.Information,
				title,
				message, 
				Resource.PagesNotAllValid,
				 new ModalWindowButtonTypes[] {
                                      ModalWindowButtonTypes.Ok
                                    });
		}

	}
}
