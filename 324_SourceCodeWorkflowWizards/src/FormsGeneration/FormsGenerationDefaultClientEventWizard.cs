/*
 * Builds and runs the designer wizard that adds a forms generation client event to an activity or
 * reconfigures an existing one. Each of the four InitializeFor* overrides calls its base method
 * and then InitializeWizard. InitializeWizard finds the event and its activity from the parent
 * according to Status, and in most cases then builds the page sequence and picks guided or
 * advanced mode from the event's stored flag. The advanced settings page is shown only in advanced
 * mode, through the WizardModeChanged handler. OnFinish copies the server and web service fields
 * from that page or from environment defaults, checks them, and executes the event item against
 * the activity.
 */
using System;
using System.Text;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;

using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using System.Windows.Controls;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Management;
using SourceCode.Framework.Collections;
using SourceCode.Workflow.Authoring.Fields;
using SourceCode.Workflow.Wizards.DefaultClient;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Wizards.Outcome;
using SourceCode.Workflow.Wizards.Notification;
using SourceCode.Workflow.Wizards.FormsGenerationClientEvent.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;




namespace SourceCode.Workflow.Wizards.FormsGeneration
{
    /// <summary>
    /// The attributes register the wizard under a fixed configuration identifier and take its
    /// toolbox name, description and icon from the DefaultClient resource set, found through the
    /// DefaultClientEventWizard type.
    /// </summary>
    [ConfigurationName("95782EE4-F800-49e8-88B8-1E29434E3846")]
    [DisplayName("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "FormsGenerationClientEventWizardDisplayName", typeof(DefaultClientEventWizard))]
    [Description("SourceCode.Workflow.Wizards.DefaultClient.Resources.Resource", "FormsGenerationClientEventWizardDescription", typeof(DefaultClientEventWizard))]
    [ToolboxBitmap(typeof(DefaultClientEventWizard), "Resources.DefaultClientEvent.ico")]
    public class FormsGenerationDefaultClientEventWizard : Wizard
    {
        #region Private variables
        /// <summary>
        /// The event being created or reconfigured, set in InitializeWizard; the pages and OnFinish
        /// all read from its EventItem.
        /// </summary>
        private FormsGenerationEvent _formsGenerationClientEvent = null;
        private DataSourceSelectionPage _dataSourceSelectionPage = null;
        /// <summary>
        /// Wraps the advanced settings page; OnFinish reads its RequiredSettings, and the mode
        /// handler shows or hides it.
        /// </summary>
        private ManageAdvancedSettings _manageAdvancedSettings = null;
        private K2Field _k2ServerName = null;
        private K2Field _k2ServiceName = null;
        /// <summary>
        /// The activity that owns the event; new events are inserted into its Events, and OnFinish
        /// passes it to Execute.
        /// </summary>
        private Activity _activity = null;
        #endregion


        #region Resource Manager

        /// <summary>
        /// Resource Manager for this Wizard.
        /// </summary>
        private ResManager _resMngr = null;
        /// <summary>
        /// Created on the first read from resString and reused afterwards, so changing resString
        /// later does not affect an instance already created.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if( _resMngr == null )
                {
                    _resMngr = new ResManager( resString );
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Current culture accessor
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                // Read fresh on every call, so it follows any change to the UI culture of the
                // current thread.
                return CultureInfo.CurrentUICulture;
            }
        }
        #endregion

        public override bool Complete()
        {
            return base.Complete();
        }

        /// <summary>
        /// Base name of the resources that GetResString reads through ResMngr.
        /// </summary>
        public static string resString = "SourceCode.Workflow.Wizards.FormsGenerationClientEvent.Resources.Resource";

        /// <summary>
        /// Get the default web service
        /// </summary>
        public Authoring.K2Field GetService
        {
            get
            {
                // Both modes return the environment's default WebServiceField, passed through
                // Clone<K2Field>.
                if (WizardMode == WizardModes.Guided)
                    return DesignHelper.GetDefaultFieldFromEnvironment(typeof(WebServiceField)).Clone<K2Field>();
                else
                    return DesignHelper.GetDefaultFieldFromEnvironment(typeof(WebServiceField)).Clone<K2Field>();
            }
        }

        public FormsGenerationDefaultClientEventWizard()
        {
            // Each event created in InitializeWizard receives this definition as its
            // WizardDefinition.
            Definition = new DefaultClientWizardDefinition();
        }


        /// <summary>
        /// Configuration method for this wizard
        /// </summary>
        private void InitializeWizard(WizardInitializeArgs e)
        {
            switch (Status)
            {
                // For a new event: find the activity from the parent, create the event, link it to
                // this wizard's definition, and insert it at InsertIndex. The code then falls
                // through to build the pages.
                case WizardStatus.NewConfiguration:
                    // Get the Activity from the parent
                    _activity = WizardHelper.GetEventActivity(e.Parent);
                    // Create the forms generation event
                    _formsGenerationClientEvent = new FormsGenerationEvent();
                    _formsGenerationClientEvent.WizardDefinition = this.Definition;

                    // Add this event to the Activity Events
                    _activity.Events.Insert(e.InsertIndex, _formsGenerationClientEvent);
                    break;

                case WizardStatus.NewDelayedConfiguration:
                    // Create the event
                    _formsGenerationClientEvent = new FormsGenerationEvent();
                    _formsGenerationClientEvent.WizardDefinition = this.Definition;
                    //Get the activity for this wizard.
                    _activity = WizardHelper.GetEventActivity(e.Parent);

                    // Add this event to the Activity Events
                    _activity.Events.Insert(e.InsertIndex, _formsGenerationClientEvent);
                    // Returns before any page is added or any mode is set, so a new delayed
                    // configuration only inserts the event.
                    return;
                case WizardStatus.Reconfiguration:
                case WizardStatus.DelayedConfiguration:
                    // For an existing event the parent must be the FormsGenerationEvent itself;
                    // its activity is reached through EventItem.Event.
                    if (e.Parent is FormsGenerationEvent)
                    {
                        _formsGenerationClientEvent = e.Parent as FormsGenerationEvent;
                    }
                    _activity = ((Authoring.EventItem)(e.Parent as FormsGenerationEvent).EventItem).Event.Activity;
                    break;
                // Any other status assigns nothing, so the event and activity fields keep their
                // earlier values for the page building below.
                default:
                    break;
            }
            //Add the "Welcome Page.
            Pages.Add(new WelcomePage());

            // The pages are added in the order they are shown: welcome, settings, data source,
            // layout, action, outcome, notification header, email, an optional destination page,
            // advanced settings, finish.
            SettingsPage settingsPage = new SettingsPage(_formsGenerationClientEvent.EventItem, this, null);
            Pages.Add(settingsPage);

            //Add the "Generation Property Page.
            _dataSourceSelectionPage = new DataSourceSelectionPage(this);
            // The data source page gets the SmartObjects, DataFields and XmlFields from the
            // event's page generation properties, plus the activity's process, so it can offer
            // process data.
            _dataSourceSelectionPage.SmartObjects = _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.SmartObjects;
            _dataSourceSelectionPage.DataFields = _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.DataFields;
            _dataSourceSelectionPage.XmlFields = _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.XmlFields;
            _dataSourceSelectionPage.CurrentProcess = this._activity.Process;

            _dataSourceSelectionPage.UseSmartObjects = true;
            _dataSourceSelectionPage.PageHelpIndex = "07004";
            // The title comes from the lblWizard_Heading entry in the resources named by
            // resString.
            _dataSourceSelectionPage.MenuTitle = this.GetResString("lblWizard_Heading");

             
            Pages.Add(_dataSourceSelectionPage);
            //Add the "layout Property Page.
            SharePoint.LayoutSelectionPage layoutSelectionPage = new SharePoint.LayoutSelectionPage(this, _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Layout);
            layoutSelectionPage.PageHelpIndex = "07005";
            Pages.Add(layoutSelectionPage);

            //Add the "Action Outcome Property Page
            ActionPropertyPage actionPropertyPage = new ActionPropertyPage(_formsGenerationClientEvent);
            actionPropertyPage.PageHelpIndex = "07008";
            Pages.Add(actionPropertyPage);

            //Add the "Redirection Outcome Property Page
            OutcomePropertyPage outcomePropertyPage = new OutcomePropertyPage(_formsGenerationClientEvent);
            outcomePropertyPage.PageHelpIndex = "07009";
            Pages.Add(outcomePropertyPage);

            //Add the "Email Notification Pages.
            SourceCode.Workflow.Wizards.Notification.EventHeaderPage actHeaderPage = new SourceCode.Workflow.Wizards.Notification.EventHeaderPage(_formsGenerationClientEvent.EventItem);
            Pages.Add(actHeaderPage);
            
            SourceCode.Workflow.Wizards.Notification.EventNotificationPage emailPage = new SourceCode.Workflow.Wizards.Notification.EventNotificationPage((Authoring.Event)_formsGenerationClientEvent, SourceCode.Workflow.Wizards.FormsGenerationClientEvent.Resources.Resource.lblWizard_Heading);
            Pages.Add(emailPage);


            // The helper decides whether this activity needs a destination page. If it adds one,
            // that page comes before the advanced settings and finish pages.
            WizardHelper.AddDestinationPageInWizardIfNeeded(_formsGenerationClientEvent.Activity, base.Pages);

            _k2ServerName = new K2Field(this);
            _k2ServiceName = new K2Field(this);

            _k2ServerName = _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Server;
            _k2ServiceName = _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Service;

            //Add the "Advanced WizardPage
            _manageAdvancedSettings = new ManageAdvancedSettings(GetAdvancedSettings(_formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Server, _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Service), this);
            _manageAdvancedSettings.Page.Visible = false;
            _manageAdvancedSettings.Page.IsEnabled = false;
            _manageAdvancedSettings.Page.Tag = "Required";
            _manageAdvancedSettings.Page.PageHelpIndex = "07003";
            Pages.Add(_manageAdvancedSettings.Page);

            //Add the "Finish" page
            Pages.Add(new FinishedPage());


            // The handler is attached before SetWizardMode is called below, so any mode change
            // raised by that call already reaches Wizard_WizardModeChanged.
            WizardModeChanged += new EventHandler(Wizard_WizardModeChanged);

            // RunWizardInAdvanced is written by OnFinish, so a reopened wizard starts in the mode
            // it was last finished in.
            if (_formsGenerationClientEvent.EventItem.RunWizardInAdvanced)
            {
                SetWizardMode(WizardModes.Advanced);
            }
            else
            {

                SetWizardMode(WizardModes.Guided);
            }
        }

        /// <summary>
        /// The base initializer runs first; InitializeWizard then switches on Status to pick the
        /// new, delayed or reconfiguration path.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            InitializeWizard(e);
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            InitializeWizard(e);
        }

        /// <summary>
        /// Finish processing, create the event
        /// </summary>
        protected override bool OnFinish(IWizardHostService host)
        {
            try
            {
                // A null result counts as every page being valid; any other page is where the user
                // is sent back.
                WizardPage errorPage = WizardHelper.GetErrorPage(base.Host, base.Pages);

                // The fields are copied before the error check, so the event item is updated even
                // when finishing is refused. Advanced mode takes the values the user entered;
                // guided mode takes the environment defaults. In both cases the web service is
                // written to the generation properties and also to EventItem.Service.
                if (WizardMode == WizardModes.Advanced)
                {
                    _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Server = _manageAdvancedSettings.Page.RequiredSettings[typeof(WorkflowServerField)].Clone<K2Field>();
                    _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Service = _manageAdvancedSettings.Page.RequiredSettings[typeof(WebServiceField)].Clone<K2Field>();
                    _formsGenerationClientEvent.EventItem.Service = _manageAdvancedSettings.Page.RequiredSettings[typeof(WebServiceField)].Clone<K2Field>();
                }
                else
                {
                    _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(WorkflowServerField)).Clone<K2Field>();
                    _formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Service = DesignHelper.GetDefaultFieldFromEnvironment(typeof(WebServiceField)).Clone<K2Field>();
                    _formsGenerationClientEvent.EventItem.Service = DesignHelper.GetDefaultFieldFromEnvironment(typeof(WebServiceField)).Clone<K2Field>();
                }

                if (errorPage == null)
                {
                    // Stores the current mode so that the next InitializeWizard reopens in the
                    // same mode.
                    if (WizardMode == WizardModes.Guided)
                    {
                        _formsGenerationClientEvent.EventItem.RunWizardInAdvanced = false;
                    }
                    else
                    {
                        _formsGenerationClientEvent.EventItem.RunWizardInAdvanced = true;
                    }
                    // Only a DesignTimeValue equal to string.Empty blocks finishing. Returning
                    // false keeps the wizard open, although the mode flag and fields above are
                    // already set.
                    if (_formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Server.DesignTimeValue == string.Empty)
                    {
                        ShowMessage("K2 Server", "Please specify a K2 server name before you finish.");
                        return false;
                    }
                    if (_formsGenerationClientEvent.EventItem.ASPNETPageGenerationProperties.Service.DesignTimeValue == string.Empty)
                    {
                        ShowMessage("K2 Web Service", "Please specify a K2 Web Service before you finish.");
                        return false;
                    }
                    // Execute applies the event item to the activity; returning true lets the
                    // wizard close.
                    _formsGenerationClientEvent.EventItem.Execute(_activity, _formsGenerationClientEvent);
                    return true;
                }
                
                else 
                {
                    // The advanced settings page may be hidden in guided mode, so it is shown and
                    // enabled before navigating, or the user could not reach the error.
                    if (errorPage is AdvancedSettingsPage)
                    {
                        _manageAdvancedSettings.Page.Visibility = System.Windows.Visibility.Visible;
                        _manageAdvancedSettings.Page.IsEnabled = true;
                    }
                    OnNavigateToPage(errorPage, Direction.First);
                    return false;
                }
               
            }
            catch (Exception ex)
            {
                // Any exception in this method is shown as an error dialog and cancels the finish,
                // with no rethrow.
                ShowMessage("Error", ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Cancel processing
        /// </summary>
        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        /// <summary>
        /// Check if it can be configured on the given instance
        /// </summary>
        protected override bool OnCanConfigureInstance(object parent)
        {
            // A process is always accepted; an activity is accepted only if the helper allows a
            // client event on it; any other parent is refused.
            if (parent is Authoring.Process)
            {
                return true;
            }
            else if (parent is Authoring.Activity)
            {
                return WizardHelper.CanClientEventBeAddedToActivity(parent as Authoring.Activity);
            }
            return false;
        }

        /// <summary>
        /// Save designtime properties
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
        }

        /// <summary>
        /// Load designtime properties
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
        }

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// Get Advanced Settings all required fields
        /// </summary>
        public static Dictionary<Type, K2Field> GetAdvancedSettings(K2Field K2ServerName, K2Field WebServicesSiteURL)
        {
            // Returns a new two-entry dictionary on each call. The two keys are distinct types, so
            // Add cannot hit a duplicate; null field values are stored as given.
            Dictionary<Type, K2Field> requiredSettings = new Dictionary<Type, K2Field>();
            requiredSettings.Add(typeof(WorkflowServerField), K2ServerName);
            requiredSettings.Add(typeof(WebServiceField), WebServicesSiteURL);

            return requiredSettings;
        }

        /// <summary>
        /// Keeps the advanced settings page visible and enabled exactly while the wizard is in
        /// advanced mode, and hidden and disabled otherwise.
        /// </summary>
        private void Wizard_WizardModeChanged(object sender, EventArgs e)
        {
            if (WizardMode == WizardModes.Advanced)
            {
                _manageAdvancedSettings.Page.Visible = true;
                _manageAdvancedSettings.Page.IsEnabled = true;
            }
            else
            {
                _manageAdvancedSettings.Page.Visible = false;
                _manageAdvancedSettings.Page.IsEnabled = false;
            }
        }

        private string GetResString(string field)
        {
            // Looks up the key in the resources named by resString, using the lazily created
            // ResMngr.
            return ResMngr.GetString(field);
        }
        private void ShowMessage(string title, string message)
        {
            // Shows a modal error dialog with an OK button, owned by the host window. The Mail
            // resource PagesNotAllValid is passed along with the title and message.
            ModalWindow.ShowMessage(Host.WindowHandle, ModalWindowIconTypes.Error, title, message, Mail.Resources.Resource.PagesNotAllValid, ModalWindowButtonTypes.OK);
        }
    }
}
