/*
 * Shows the welcome page of the SmartObject event wizard, where a checkbox records whether the
 * event runs in advanced mode. The flag lives in the event's EventItem.RunAdvanceMode. It is read
 * into the checkbox on activation and written back on deactivation. Each time it changes, the
 * wizard is switched between the Vertical layout (advanced) and the Normal layout.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.SmartObjects;

namespace SourceCode.Workflow.Wizards.SmartObjects
{
	/// <summary>
	/// Interaction logic for WelcomePage.xaml
	/// </summary>
	public partial class WelcomePage : WizardPage
	{
		public WelcomePage(SmartObjectEvent soEvent)
			: base(soEvent)
		{
			InitializeComponent();
			InitializeResources();
			PageHelpIndex = "22001";
		}

		protected override bool OnActivate()
		{
			LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{			
			(DataObject as SmartObjectEvent).EventItem.RunAdvanceMode = chkWelcomePage_AdvancedMode.IsChecked.Value;
			SetWizardMode();
			return true;
		}

		protected override bool OnValidate()
		{
			return true;
		}

		private void InitializeResources()
		{
			try
			{
				using (ResManager res = new ResManager("SourceCode.Workflow.Wizards.SmartObjects.Resources.Resource"))
				{
					res.InitializeResources(this);
					// The background image is built inside the same try block, so a failure
					// loading either the resources or the image ends in the same error dialog.
					this.Background = new ImageBrush(Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(Wizards.Resources.SmartObjectMethodWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
				}
			}
			catch (Exception ex)
			{
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error,
                    Wizards.Resources.MessageBoxTitle_General,
					ex.Message.ToString(),
					SourceCode.Framework.ModalWindowButtonTypes.Ok);
			}
		}

        /// <summary>
        /// Applies the layout at once when the box is ticked, rather than waiting for the page to
        /// be left.
        /// </summary>
        private void chkWelcomePage_AdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            SetWizardMode();
        }

		private void SetWizardMode()
		{
			// Does nothing while the page has no wizard, and the layout is applied later on
			// activation or deactivation.
			if (Wizard != null)
			{
				bool customWizard;
				// A ticked box gives Vertical and an unticked one gives Normal.
				customWizard = chkWelcomePage_AdvancedMode.IsChecked.Value;
				if (customWizard == true)
				{
					Wizard.SetWizardMode(SourceCode.Framework.WizardModes.Vertical);
				}
				else
				{
					Wizard.SetWizardMode(SourceCode.Framework.WizardModes.Normal);
				}
			}
		}

		private void LoadData()
		{
			chkWelcomePage_AdvancedMode.IsChecked = (DataObject as SmartObjectEvent).EventItem.RunAdvanceMode;
			SetWizardMode();
		}
	}
}
