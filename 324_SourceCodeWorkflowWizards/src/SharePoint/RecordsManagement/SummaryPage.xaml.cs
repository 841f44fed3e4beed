#region Using Directives
using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement;
using SourceCode.Workflow.WizardFramework.Localization;
#endregion // using

    


namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    /// <summary>
    /// Interaction logic for SummaryPage.xaml
    /// </summary>
    public partial class SummaryPage : WizardPage
    {
        #region Construction and Deconstruction
        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryPage"/> class.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public SummaryPage(PersistableContainerObject obj)
            : base(obj)
        {
            this.InitializeComponent();
            PageHelpIndex = "17019";
        }
        #endregion // Construction and Deconstruction

        #region private properties
        /// <summary>
        /// The wizard object.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard { get { return this.DataObject as RecordsManagementWizard; } }

        #endregion
        #region WizardPage Overrides 
        /// <summary>
        /// Inherited from IWizardPage, this allows you to handle the "enter" event of the page; that is, the event where the wizard user enters the page by clicking next or back to come back in.
        /// </summary>
        /// <returns>
        /// True if data is okay and user is free to enter page, false if not.  This does nothing, too, really.  It's meant for setting up the data for the page, so that's why it doesn't have a return value set to false by default
        /// </returns>
        protected override bool OnActivate()
        {
           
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
                // Pages are re-toggled only for a new wizard. In the property wizard this step
                // does nothing.
                if(RecordsManagementWizard != null)
                {
                    RecordsManagementWizard.ToggleCorrectPages();
                }
            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack trace, so any failure in ToggleCorrectPages
                // stops the page from being left.
                throw;
            }
            return base.OnDeactivate();
        }
        /// <summary>
        /// Raises the System.Windows.FrameworkElement.Initialized event. This method is
        /// invoked whenever System.Windows.FrameworkElement.IsInitialized is set to true
        /// internally.
        /// </summary>
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param>
        protected override void OnInitialized(EventArgs e)
        {
            // RecordsManagementWizard must not be null here, because its ResourcePath is read
            // without a check.
            ResManager resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            resourceManager.InitializeResources(this);
            this.Background = new System.Windows.Media.ImageBrush(SourceCode.Workflow.WizardFramework.Controls.CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SharePointRecordsManWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
            // The base Initialized event is raised after the resources and background are set.
            base.OnInitialized(e);
        }
        #endregion // WizardPage Overrides
    }
}
