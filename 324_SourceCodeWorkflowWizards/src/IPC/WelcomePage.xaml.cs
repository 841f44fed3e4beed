namespace SourceCode.Workflow.Wizards.IPC
{
    using System;
    using System.Drawing.Imaging;
    using System.Windows;

    using SourceCode.Workflow.Design.IPC;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;

    using Framework = SourceCode.Framework;
    using WF = SourceCode.Workflow.WizardFramework;

    /// <summary>
    /// A page for welcome page of the IPC.
    /// </summary>
    public partial class WelcomePage : WF.WizardPage
    {
        /// <summary>
        /// Initializes an instance of WelcomePage class.
        /// </summary>
        /// <param name="dataObject">The DataObject for the wizard. It is passed into this class by the framework.</param>
        public WelcomePage(IPCInternal dataObject)
            : base(dataObject)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "11001";
        }

        /// <summary>
        /// This method is called when the plugin context is set for this page.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }

        /// <summary>
        /// This method is called when the Initialized Event is raised for this page.
        /// </summary>
        /// <param name="e"> Event Improperties</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Called after the base handler so the page's controls already exist when their texts
            // and the background are applied.
            this.InitializeResources();
        }

        /// <summary>
        /// This method is called when the user clicks next or back to navigate to this page.
        /// </summary>
        /// <returns>A boolean value indicating the result of this processing.</returns>
        protected override bool OnActivate()
        {
            return true;
        }

        /// <summary>
        /// This method is called when the user clicks next or back to navigate away from this page.
        /// </summary>
        /// <returns>A boolean value indicating the result of this processing.</returns>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// This method is called before moving to the next or previous page in the wizard.
        /// </summary>
        /// <returns>A boolean value indicating the result of this processing.</returns>
        protected override bool OnValidate()
        {
            // Always true, so this page never blocks moving to another page.
            return true;
        }

        /// <summary>
        /// This method is called when the Loaded Event is raised for this page.
        /// </summary>
        /// <param name="sender">The sender object for this event handler.</param>
        /// <param name="e">Routed events to register for this event handler for this page.</param>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before Focus. When the switch has just been disabled, WPF refuses focus on a
            // disabled element, and Focus leaves focus where it was.
            this.LoadAdvancedMode();
            this.chkRunAdvancedMode.Focus();
        }

        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            // Raised both by the user and by code that sets IsChecked, so a programmatic check
            // also switches the wizard to advanced mode.
            this.SetAdvancedMode(Framework.WizardModes.Advanced);
        }

        private void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SetAdvancedMode(Framework.WizardModes.Normal);
        }

        /// <summary>
        /// Initializes the strings from resource.
        /// </summary>
        private void InitializeResources()
        {
            // The base name must match the one used by the generated Resource class, so both read
            // the same resource table.
            ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.IPC.Resources.Resource");
            resManager.InitializeResources(this);
            // The background is rebuilt from the GIF resource each time this runs and replaces any
            // brush set in markup.
            this.Background = new System.Windows.Media.ImageBrush(
                CommonMethods.CreateBitmapFromSource(
                SourceCode.Workflow.Wizards.Resources.IPCEventWizardImage,
                ImageFormat.Gif));
        }

        /// <summary>
        /// Disables the advanced mode option when the page is hosted in a wizard.
        /// </summary>
        private void LoadAdvancedMode()
        {
            // Without a host wizard the switch stays enabled. Once the page is hosted, it is
            // always disabled, so the user cannot change the wizard mode from here.
            if (this.Wizard == null)
            {
                return;
            }
            this.chkRunAdvancedMode.IsEnabled = false;
        }

        /// <summary>
        /// Sets the advanced mode.
        /// </summary>
        /// <param name="mode">Indicates if is Normal or Advanced.</param>
        private void SetAdvancedMode(Framework.WizardModes mode)
        {
            // Without a host wizard, toggling the switch changes only the check box and has no
            // other effect.
            if (this.Wizard == null)
            {
                return;
            }
            this.Wizard.SetWizardMode(mode);
        }
    }
}
