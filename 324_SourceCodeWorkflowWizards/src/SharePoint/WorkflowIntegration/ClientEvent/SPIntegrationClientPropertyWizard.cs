/*
 * Provides a property wizard for a SharePoint workflow-integration client event. Initialize keeps
 * the parent only if it is a SharePointEvent, then builds the page list and sets Basic or Advanced
 * mode from the event item's RunInAdvancedMode flag. Pages are added in a fixed order: welcome,
 * task settings, then notification. Execute passes straight to the base class.
 */
using System.Net;

using SourceCode.Configuration;
using SourceCode.Framework;

using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;

using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;

using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Notification;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    /// <summary>
    /// Class SPIntegrationClientPropertyWizard.
    /// </summary>
    [ConfigurationName("BBD0653D-6401-414b-A1E2-9C55D28E713E")]
    [DisplayNameAttribute("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource", "labelClientWizardDisplayName", typeof(SPIntegrationClientPropertyWizard))]
    [DescriptionAttribute("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource", "labelClientWizardDescription", typeof(SPIntegrationClientPropertyWizard))]
    public class SPIntegrationClientPropertyWizard : PropertyWizard 
    {
        /// <summary>
        /// The event being edited, taken from the initialize arguments; when the parent is another
        /// type it stays null and no pages are built.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SharePointEvent _clientEvent;
        /// <summary>
        /// The event's item, read once in Initialize; its RunInAdvancedMode value decides the
        /// wizard mode.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SharePointEventItem _clientEventItem;

        private WelcomePage _welcomePage = null;
        private TaskSettingsPage _connectionSettingsPage = null;
        private TaskSettingsPage _taskSettingsPage = null;
        public CredentialCache MyCredentialCache = new CredentialCache();
        public WizardData WizardData = new WizardData();

        /// <summary>
        /// Represents the constructor SPIntegrationClientPropertyWizard
        /// </summary>
        public SPIntegrationClientPropertyWizard()
        {
            // The definition is set in the constructor, so it exists before Initialize runs.
            this.Definition = new ClientEventPropertyWizardDefintion();
        }

        /// <summary>
        /// Overridden mthod - Initialize
        /// </summary>
        /// <param name="e"></param>
        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);
            // The 'as' cast gives null for any other parent type instead of throwing.
            _clientEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client.SharePointEvent;
            // Returning here leaves Pages empty and the wizard mode unset.
            if (_clientEvent == null)
                return;

            _clientEventItem = _clientEvent.EventItem;

            this.InitPages();
            // Only a value equal to true selects Advanced mode; any other value falls through to
            // Basic.
            if (_clientEventItem.RunInAdvancedMode == true)
            {
                this.SetWizardMode(WizardModes.Advanced);
            }
            else
            {
                this.SetWizardMode(WizardModes.Basic);
            }
            this.StartupPage = _connectionSettingsPage as IWizardPage;
        }

        /// <summary>
        /// Overridden method - Execute
        /// </summary>
        /// <param name="host"></param>
        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
        }

        /// <summary>
        /// Function to initialize the Pages
        /// </summary>
        private void InitPages()
        {
            // Initialize Welcome Page
            _welcomePage = new WelcomePage();
            
            // Initialize Task Setting Page
            _taskSettingsPage = new TaskSettingsPage(_clientEvent);

            // The order of these Add calls sets the page order: welcome, task settings,
            // notification.
            this.Pages.Add(_welcomePage);
            this.Pages.Add(_taskSettingsPage);
            // The notification page gets the same event, cast to Event, plus a header text from
            // the resources.
            this.Pages.Add(new EventNotificationPage463((Event)_clientEvent, Resource.lblWizardHeader));
            EnablePagesForActionSelected();
        }

        private void EnablePagesForActionSelected() { }
    }
}
