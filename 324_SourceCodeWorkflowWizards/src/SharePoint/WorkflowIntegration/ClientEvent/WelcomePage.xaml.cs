/*
 * Lets the user switch the wizard between basic and advanced mode with one check box on the
 * opening page. On each activation LoadData sets the box from the current mode. The Checked and
 * Unchecked handlers pass any change back to the wizard through SetWizardMode. Localized strings
 * and the background image are applied once, from OnInitialized.
 */
#region Namespace Imports
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework.Validation;
using System.Globalization;
using System.ComponentModel;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
	/// <summary>
	/// Interaction logic for WelcomePage.xaml
	/// </summary>
	public partial class WelcomePage
	{

		#region ::: DataObject - Private Members :::
        /// <summary>
        /// Uses an `as` cast, so this gives null when the data object is not a SharePointEvent.
        /// </summary>
        private SharePointEvent ClientDefinition
        {
            get
            {
                return DataObject as SharePointEvent;
            }
        }
        #endregion

        #region ::: Globalization - Private Members :::
        private ResManager _resMngr = null;
        /// <summary>
        /// Created on first read and reused after that; it loads from the same resource set as the
        /// other client event pages.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource");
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
        #endregion

        /// <summary>
        /// The handlers are attached after InitializeComponent, which creates the check box they
        /// hang on.
        /// </summary>
        public WelcomePage()
		{
			this.InitializeComponent();
			chkRunAdvancedMode.Checked += new RoutedEventHandler(chkRunAdvancedMode_Checked);
			chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_UnChecked);
			this.PageHelpIndex = "18001";
		}

		/// <summary>
		/// Reloads on every activation, so the box shows the mode even if another page or wizard
		/// action changed it.
		/// </summary>
		protected override bool OnActivate()
		{
			LoadData();
			return true;
		}

		protected override bool OnDeactivate()
		{
			SaveData();
			return true;
		}

		protected override bool OnValidate()
		{
			return true;
		}

		/// <summary>
		/// Runs once when initialization ends, after the base raises the Initialized event.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			InitializeResources();
		}

		#region :: INIT ::
		/// <summary>
		/// Localized strings are applied first, then the GIF wizard image becomes the page
		/// background.
		/// </summary>
		private void InitializeResources()
		{
			ResMngr.InitializeResources(this);
			this.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(ClientEvent.Resources.SharePointWorkflowClientIntegrationWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
		}
		#endregion ENDINIT ::

		#region :: DATA HANDLING ::
		/// <summary>
		/// This method loads data associated with the page.
		/// </summary>
		internal void LoadData()
		{
			// WPF raises Checked or Unchecked only when IsChecked actually changes. When it does
			// change here, the handler sets the mode to the value that was just read.
			if (Wizard.WizardMode == Framework.WizardModes.Advanced)
			{
				chkRunAdvancedMode.IsChecked = true;
			}
			else
			{
				chkRunAdvancedMode.IsChecked = false;
			}
		}

		/// <summary>
		/// This method saves data on the page.
		/// </summary>
		private void SaveData()
		{

		}
		#endregion ENDDATA HANDLING ::

		#region :: Events ::
		/// <summary>
		/// Checking the box switches the whole wizard into advanced mode at once; unchecking
		/// switches it back to basic.
		/// </summary>
		private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
		{
			this.Wizard.SetWizardMode(Framework.WizardModes.Advanced);
		}

		private void chkRunAdvancedMode_UnChecked(object sender, RoutedEventArgs e)
		{
			this.Wizard.SetWizardMode(Framework.WizardModes.Basic);
		}
		#endregion
	}
}
