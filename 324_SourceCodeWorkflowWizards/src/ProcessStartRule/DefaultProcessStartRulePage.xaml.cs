/*
 * Wizard page that turns a process's start rule on or off through one checkbox and, where code
 * editing is allowed, opens the rule's code window. Each time the page is shown, LoadData copies
 * whether a rule exists into the checkbox and sets the ribbon's visibility. Leaving the page or
 * clicking the view code item runs SaveData, which turns the checkbox back into a rule on the
 * page's DataObject. The process passed to the constructor is used only to look up the document
 * service.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.ProcessStartRule.Resources;
using SourceCode.Framework; 
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.VisualDesigners;
using ModalWindowIconTypes = SourceCode.Framework.ModalWindowIconTypes; 

namespace SourceCode.Workflow.Wizards.ProcessStartRule
{
	/// <summary>
	/// Interaction logic for DefaultProcessStartRulePage.xaml
	/// </summary>
	public partial class DefaultProcessStartRulePage : WizardPage
	{
		#region Fields 

		Process _process; 
		#endregion 

		#region Constructors 

		public DefaultProcessStartRulePage(Process process)
            : base(process)
		{
			this._process = process;

			//Set the HelpLink property (map to local help)
			this.PageHelpIndex = "47001";

			this.InitializeComponent();
		}

		#endregion 

		#region Event Handlers 

 		#region protected override void OnInitialized(EventArgs e)
		protected override void OnInitialized(EventArgs e)
		{
			// This runs once InitializeComponent has loaded the XAML, so the named controls that
			// InitializeResources labels already exist.
			this.OnInitialize();
			this.InitializeResources();

		}
		#endregion

 		#region protected override bool OnActivate()
		/// <summary>
		/// OnActivate method is used before page is shown.
		/// </summary>
		protected override bool OnActivate()
		{

			this.LoadData();

			return true;
		}
		#endregion

 		#region protected override bool OnDeactivate()
		/// <summary>
		/// OnDeactivate method is called when page is about to be hidden
		/// </summary>
		protected override bool OnDeactivate()
		{
			// SaveData always returns true, so leaving the page is never blocked.
			return this.SaveData();

		}
		#endregion

 		#region protected override bool OnValidate()
		/// <summary>
		/// OnValidate is called when moving away from the page.  
		/// Validation code should always be stored in OnValidate
		/// </summary>
		protected override bool OnValidate()
		{
			return true; 
		}
		#endregion

 		#region protected override void OnSetPluginContext()
		/// <summary>
		/// OnSetPluginContext method is called when the WorkflowPageHost finds a page that 
		/// implements the IWorkflowProcessContextPlugin,  IWorkflowProcessActivityTypeContextPlugin or
        /// IWorkflowActivityContextPlugin. 
		/// </summary>
		protected override void OnSetPluginContext()
		{
			base.OnSetPluginContext();
		}
		#endregion

		#region private void InitializeResources()
		private void InitializeResources()
		{
			this.TitleBarContent = Resource.TitleBarContent;
			this.InfoBarContent = Resource.InfoBarContent;
			
			this.viewCodeRibbonItem.Header = Resource.viewCodeRibbonItem; 
			this.chkEnableStartRule.Content = Resource.chkEnableStartRule;

		}
		#endregion
 		
 		#region private void viewCodeRibbonItem_Click(object sender, RoutedEventArgs e)
		private void viewCodeRibbonItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Saving first makes sure that a rule just enabled by the checkbox exists, so its
				// extender can open. If the box is cleared, the rule is removed and no window
				// opens, but the host still closes.
				SaveData();

				if (this.Rule != null && this.Rule.Extender != null)
				{
					this.Rule.Extender.OpenWindow();
				}

				Wizard.Host.Close(true);
			}
			catch (Exception ex)
			{
				// An exception from saving, opening the window or closing the host ends up here,
				// and its message is shown in a modal error box with an OK button.
				VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
		}
		#endregion

        private void LoadData()
        {
            if (this.Rule != null)
            {
                chkEnableStartRule.IsChecked = true;
            }
            else
            {
                chkEnableStartRule.IsChecked = false; 
            }

            if (IsIDocumentServiceAvailable())
            {
                pageRibbon.Visibility = Visibility.Visible;
                this.viewCodeRibbonItem.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden, rather than Collapsed, keeps the ribbon's layout space while it cannot
                // be used.
                pageRibbon.Visibility = Visibility.Hidden;
                this.viewCodeRibbonItem.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// There are four cases: no rule and checked creates a default rule; no rule and unchecked
        /// changes nothing; a rule and unchecked removes it; a rule and checked keeps the existing
        /// rule unchanged.
        /// </summary>
        private bool SaveData()
        {
			if (this.Rule == null)
			{
				if (chkEnableStartRule.IsChecked.Value == true)
				{
					this.Rule = new SourceCode.Workflow.Design.ProcessStartRule.DefaultProcessStartRule();
				}
			}
			else
			{
				if (chkEnableStartRule.IsChecked.Value == false)
				{
					this.Rule = null;
				}
			}
            return true;
        }


        private SourceCode.Workflow.Authoring.ProcessStartRule Rule
        {
            get
            {
                // This yields null when the data object is not a Process, and LoadData shows that
                // as an unchecked box.
                if (this.DataObject is Process)
                {
                    return ((Process)this.DataObject).StartRule;
                }
                else
                {
                    return null;
                }
            }
            set 
            {
                ((Process)this.DataObject).StartRule = value; 
            }
        }

        private bool IsIDocumentServiceAvailable()
        {
            // Both the licence feature and the document service are required, and when the feature
            // is off, the && skips the service lookup.
            if (K2LicenseProvider.IsFeatureEnabled("Allow Code Editing")
                    && this._process.GetService(typeof(SourceCode.Framework.IDocumentService)) != null)
                return true;

            return false;
        }

        #endregion
    }
}
