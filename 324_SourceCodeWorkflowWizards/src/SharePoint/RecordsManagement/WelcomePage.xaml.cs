#region Using Directives
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement;
using SourceCode.Workflow.WizardFramework.Localization;
using System.Windows;
#endregion // using

    


namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : WizardPage
    {
        #region Private Members
        /// <summary>
        /// Set when the page is left, and forced to true when the wizard cannot switch modes.
        /// </summary>
        private bool IsAdvance;
        #endregion
        #region private Events
        private void chkRunAdvancedMode_Checked(object sender, RoutedEventArgs e)
        {
            // Switch to Advanced Mode
            Wizard.SetWizardMode(WizardModes.AdvancedMode);
            
        }
        private void chkRunAdvancedMode_Unchecked(object sender, RoutedEventArgs e)
        {
            // Switch to Simple Mode.
            Wizard.SetWizardMode(WizardModes.SimpleMode);
           
        }
        private void RunCheck()
        {
        }
        #endregion
        #region Construction and Deconstruction
        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public WelcomePage(PersistableContainerObject obj)
            : base(obj)
        {
            PageHelpIndex = "17001";
            this.InitializeComponent();
        }
        #endregion // Construction and Deconstruction

        #region private properties
        /// <summary>
        /// The wizard object.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard { get { return this.DataObject as RecordsManagementWizard; } }
        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard { get { return this.DataObject as RecordsManagementPropertyWizard; } }

        #endregion
        #region WizardPage Overrides 
        /// <summary>
        /// Raises the System.Windows.FrameworkElement.Initialized event. This method is
        /// invoked whenever System.Windows.FrameworkElement.IsInitialized is set to true
        /// internally.
        /// </summary>
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // RecordsManagementWizard must not be null here, because its ResourcePath is read
            // without a check.
            ResManager resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            resourceManager.InitializeResources(this);
            // The mode handlers are attached after the base initialization has run.
            this.chkRunAdvancedMode.Checked +=new RoutedEventHandler(chkRunAdvancedMode_Checked);
            this.chkRunAdvancedMode.Unchecked += new RoutedEventHandler(chkRunAdvancedMode_Unchecked);
            this.Background = new System.Windows.Media.ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SharePointRecordsManWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
        }
        /// <summary>
        /// Inherited from IWizardPage, this allows you to handle the "enter" event of the page; that is, the event where the wizard user enters the page by clicking next or back to come back in.
        /// </summary>
        /// <returns>
        /// True if data is okay and user is free to enter page, false if not.  This does nothing, too, really.  It's meant for setting up the data for the page, so that's why it doesn't have a return value set to false by default
        /// </returns>
        protected override bool OnActivate()
        {
            // The checkbox state is set on every entry to the page. For a new wizard this restores
            // the choice made when the page was last left, unless modes are locked.
            CheckForCanWizardChangeModes();
            return true;
        }
        /// <summary>
        /// Inherited from IWizardPage, this allows you to handle the "leave" event of the page; that is, the event where the wizard user clicks the "next" button to go forward or the "back" button to go backward.
        /// </summary>
        /// <returns>
        /// True if data is okay and user is free to change pages, false if not &amp; user is not allowed to leave current page.
        /// </returns>
        protected override bool OnDeactivate()
        {
            try
            {
                // Throws if IsChecked is null. The catch below swallows this, so leaving the page
                // is never blocked.
                IsAdvance = chkRunAdvancedMode.IsChecked.Value;
                if(RecordsManagementWizard != null)
                {
                    RecordsManagementWizard.RunAdvancedMode = chkRunAdvancedMode.IsChecked.Value;
                    // The mode is stored before the page set is rebuilt, so ToggleCorrectPages
                    // sees the new value.
                    RecordsManagementWizard.ToggleCorrectPages();
                }
                else
                {                    
                    // In the property wizard, the mode already comes from the saved event item, so
                    // only the pages are toggled.
                    RecordsManagementPropertyWizard.ToggleCorrectPages();
                }
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
            }
            return true;
        }
        /// <summary>
        /// Inherited from IWizardPage, this allows you to control the movement the wizard makes once the user is on this page when they click "next" or "back".
        /// </summary>
        /// <returns>
        /// True if on last page an user clicked finish; false if on any other page or the user clicked "back".
        /// </returns>
        protected override bool OnValidate()
        {
            return true;
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources for the <see cref="WelcomePage"/> class.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the reference is cleared; the handlers stay attached to the checkbox until it
            // is collected.
            if (disposing)
            {
                chkRunAdvancedMode = null;
            }
            base.Dispose(disposing);
        }
        #endregion // WizardPage Overrides
        #region public methods
        /// <summary>
        /// Configures the page view.
        /// </summary>
        /// <param name="AdvancedMode">Whether advanced mode is checked.</param>
        public void ConfigurePageView(bool AdvancedMode)
        {
            chkRunAdvancedMode.IsChecked = AdvancedMode;
        }
        /// <summary>
        /// Checks for can wizard change modes.
        /// </summary>
        private void CheckForCanWizardChangeModes()
        {
            if (RecordsManagementWizard != null)
            {
                if (RecordsManagementWizard.CanWizardChangeModes())
                {
                    chkRunAdvancedMode.IsEnabled = true;
                    // A new wizard that can switch modes starts in simple mode and keeps the choice
                    // made when the page was left.
                    chkRunAdvancedMode.IsChecked = IsAdvance;
                }
                else
                {
                    chkRunAdvancedMode.IsEnabled = false;
                    // When modes cannot be switched, advanced mode is forced and the checkbox is
                    // locked.
                    chkRunAdvancedMode.IsChecked = true;
                    IsAdvance = true;
                }
            }
            else
            {
                // The property wizard shows the mode saved with the event, rather than a default.
                chkRunAdvancedMode.IsChecked = RecordsManagementPropertyWizard.RecordsManagementEvent.EventItem.RunAdvancedMode;
                if (RecordsManagementPropertyWizard.CanWizardChangeModes())
                {
                    
                    chkRunAdvancedMode.IsEnabled = true;
                }
                else
                {
                    chkRunAdvancedMode.IsEnabled = false;
                }         
            }
        }
        #endregion

    }
}
