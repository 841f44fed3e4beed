/*
 * Adds a new SharePoint client event to a workflow activity, or edits an existing one, at design
 * time. Initialization resolves the process, activity and event from the parent object into the
 * shared WizardData, inserts a new event into the activity, builds the pages and sets the wizard
 * mode. On each forward step, GetNextPage shows or hides the forms pages to match the event item's
 * forms technology and source. OnActivated copies the site URL and forms settings from the
 * process-level integration definition. OnFinish checks the pages and then executes the event item
 * against the current process and activity. When InitializationArgs is set, only the action and
 * outcome pages are built, and the page-toggling logic is skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Net;

using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Outcome;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;
using SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent
{
    using Process = SourceCode.Workflow.Authoring.Process;

    /// <summary>
    /// The attributes register the wizard under a configuration identifier. They take the display
    /// name and description from the ResourceString resource set and the toolbox icon from an
    /// embedded resource.
    /// </summary>
    [ConfigurationName("ACD8A8B9-2481-4384-BA5C-C27A160DCB4F")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource", "labelClientWizardDisplayName", typeof(SPIntegrationClientWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource", "labelClientWizardDescription", typeof(SPIntegrationClientWizard))]
    [ToolboxBitmap(typeof(SPIntegrationClientWizard), "Resources.sharepoint_workflow_integration_client_event.ico")]
    public class SPIntegrationClientWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        #region Construction

        /// <summary>
        /// Definition must be a ClientEventWizardDefinition before any other member runs, because
        /// InitializationArgs casts Definition to that type. The mode-change handler keeps the task
        /// settings controls in step with Default and Advanced mode switches.
        /// </summary>
        public SPIntegrationClientWizard()
        {
            base.Definition = new ClientEventWizardDefinition();
            base.WizardModeChanged += new EventHandler(this.SPIntegrationClientWizard_WizardModeChanged);
        }
        #endregion

        #region Resource String

        /// <summary>
        /// This is the same base name that the class attributes spell out, and ResMngr uses it, so
        /// a rename must change both places.
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.ClientEvent.Resource";

        #endregion

        #region Private Variables

        /// <summary>
        /// Written as a side effect by CheckForProcessWizardDefinition and
        /// HasPublishingWorkflowIntegration, and read by GetProcessData to copy the site URL and
        /// forms settings.
        /// </summary>
        public WFIntegrationPropertyWizardDefinition procWizDefinition;
        /// <summary>
        /// The event being configured. GetK2Context creates it for Process and Activity parents, or
        /// reuses it when the parent is itself a SharePointEvent. Every page is built around this
        /// object.
        /// </summary>
        private SharePointEvent _clientEvent;
        /// <summary>
        /// Taken from _clientEvent.EventItem during Initialize. It holds the site URL, the forms
        /// settings and the mode flags that OnFinish writes back before executing.
        /// </summary>
        private SharePointEventItem _clientEventItem;
        /// <summary>
        /// Set only when a dropped client event finds no integration definition on its process, so
        /// the process wizard must run first.
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.WorkflowIntegrationWizard _processWizard;
        /// <summary>
        /// Recomputed on every forward step in GetNextPage. When it is true, the forms-page
        /// toggling block is skipped for that step.
        /// </summary>
        private bool _newActionSelected = false;
        /// <summary>
        /// Set on drop when the process wizard is inserted ahead of this one. OnActivated then
        /// waits until that wizard reports Complete before pulling process data.
        /// </summary>
        private bool _ParentToRunFirst = false;

        // Wizard Pages
        private WelcomePage _welcomePage;
        private TaskSettingsPage _taskSettingsPage;
        private ASPNETNetworkSourceSettingsPage _networkSourceSettingsPage;
        private StartActionPage _startActionPage;
        private Notification.EventNotificationPage463 _eventNotificationPage;
        private Notification.EventHeaderPage _eventHeaderPage;
        private Outcome.ActionPropertyPage _actionPropertyPage;
        private Outcome.OutcomePropertyPage _outcomePropertyPage;
        private DefaultActionSelectionPage _defaultActionSelectionPage;
        private SummaryPage _summaryPage;

        // ASPX Pages
        private DataSourceSelectionPage _aspnetDataSourceSelectionPage;
        /// <summary>
        /// These pages exist only in full mode. InitializePagesForDisplay starts them hidden, and
        /// GetNextPage reveals them based on the forms source.
        /// </summary>
        private LayoutSelectionPage _aspnetLayoutSelectionPage;
        private ASPNETSettingsPage _aspnetSettingsPage;

        /// <summary>
        /// These process wizards are not allowed together with the client event.
        /// </summary>
        private const string _processWizardsDenied = "Forms Process Property Wizard,InfoPath Process Property Wizard,BBEB0643-3CEF-4f3b-BF99-AB6FCE83343F";

        #endregion Private Variables

        #region Properties

        /// <summary>
        /// Stored on the definition rather than on the wizard. Null selects the full page set; a
        /// value selects the reduced action and outcome pages. OnFinish clears it, so a later run
        /// of the wizard builds the full set.
        /// </summary>
        public WorkflowIntegrationInitilzationArgs InitializationArgs
        {
            get
            {
                return (this.Definition as ClientEventWizardDefinition).InitArgs;
            }
            set
            {
                (this.Definition as ClientEventWizardDefinition).InitArgs = value;
            }
        }

        /// <summary>
        /// Read-only from outside. It can be null until Initialize runs, in which case
        /// GetProcessData creates a blank item.
        /// </summary>
        public SharePointEventItem ClientEventItem
        {
            get { return this._clientEventItem; }
        }

        private ResManager _resMngr;
        /// <summary>
        /// Created on first access and reused afterwards. The new modifier hides the base member,
        /// so code that reaches this wizard through its own type reads this resource set.
        /// </summary>
        public new ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager(ResourceString);
                }

                return _resMngr;
            }
        }

        /// <summary>
        /// Read on every access, so a change of UI culture is picked up by the next message lookup.
        /// </summary>
        public System.Globalization.CultureInfo CI { get { return System.Globalization.CultureInfo.CurrentUICulture; } }

        public CredentialCache MyCredentialCache = new CredentialCache();
        /// <summary>
        /// Shared with the process wizard inserted on drop, so both wizards work on the same
        /// CurrentProcess and CurrentActivity.
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData = new SourceCode.Workflow.Wizards.SharePoint.Common.WizardData();
        #endregion Properties

        /// <summary>
        /// Filled from _processWizardsDenied the first time CanConfig needs it. It then stays
        /// filled, so the split happens once per wizard instance.
        /// </summary>
        private List<string> wizardsDenied = new List<string>();

        #region Base Overrides

        /// <summary>
        /// Initialize into a brand new execution 
        /// </summary>
        private void Initialize(object parent, int insertIndex, bool AddBase)
        {
            // A null parent does nothing at all, which leaves the wizard without pages.
            if (parent != null)
            {
                // Must run first: it sets _clientEvent and WizardData.CurrentActivity, and every
                // step below depends on them.
                GetK2Context(parent);
                _clientEventItem = _clientEvent.EventItem;

                // AddBase is true only for new executions. Delayed executions and re-executions
                // work on an event that the activity already holds.
                if (AddBase)
                {
                    // insertIndex is only used when the activity already has events. For example,
                    // an index of 1 in an activity with three events makes the new event the
                    // second one. An empty list takes a plain Add.
                    if (WizardData.CurrentActivity.Events.Count != 0)
                    {
                        WizardData.CurrentActivity.Events.Insert(insertIndex, this._clientEvent);
                    }
                    else
                    {
                        WizardData.CurrentActivity.Events.Add(this._clientEvent);
                    }
                }

                // The pages are created before the code files and the mode, because setting the
                // mode raises WizardModeChanged, and that handler uses the task settings page.
                SetPages();

                try
                {
                    // A failure while setting the activity's succeeding rule is swallowed, so
                    // initialization still sets the mode and forms settings.
                    AddCodeFiles(WizardData.CurrentActivity);
                }
                catch { }

                // Restores the mode that OnFinish saved the last time the wizard finished.
                if (this._clientEventItem.RunInAdvancedMode)
                {
                    base.SetWizardMode(WizardModes.Advanced);
                }
                else
                {
                    base.SetWizardMode(WizardModes.Default);
                }

                // This step can only raise the mode to Advanced and never lowers it. A process
                // definition that runs in advanced mode therefore overrides an event that was
                // saved in Default mode.
                CheckProcessAdvanceOption();
                // The process definition's forms technology and source overwrite the event item's
                // values on every initialization.
                CheckAndSetFormsTech();

            }
        }

        /// <summary>
        /// Scans every property wizard definition of the process. Any integration definition that
        /// has RunInAdvancedMode set switches this wizard to Advanced.
        /// </summary>
        private void CheckProcessAdvanceOption()
        {
            foreach (object c in WizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions)
            {
                // found
                if (c is WFIntegrationPropertyWizardDefinition)
                {
                    WFIntegrationPropertyWizardDefinition wizDef = c as WFIntegrationPropertyWizardDefinition;
                    if (wizDef.RunInAdvancedMode)
                    {
                        base.SetWizardMode(WizardModes.Advanced);
                    }
                }
                
            }
        }

        /// <summary>
        /// The loop has no break, so if a process holds more than one integration definition, the
        /// last one's forms technology and source win.
        /// </summary>
        private void CheckAndSetFormsTech()
        {
            foreach (object c in WizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions)
            {
                // found
                if (c is WFIntegrationPropertyWizardDefinition)
                {
                    this._clientEventItem.ProcessDefinition.FormsTechnology = (c as WFIntegrationPropertyWizardDefinition).FormsTechnology;
                    this._clientEventItem.TaskForm.FormsTechnology = (c as WFIntegrationPropertyWizardDefinition).FormsTechnology;
                    this._clientEventItem.TaskForm.FormsSource = (c as WFIntegrationPropertyWizardDefinition).FormsSource;
                }
            }
        }

        /// <summary>
        /// Passes the host's insert index and AddBase true, so the new event is placed into the
        /// activity.
        /// </summary>
        public override void InitializeForNewExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            this.Initialize(e.Parent, e.InsertIndex, true);
        }
        /// <summary>
        /// Initializes through the base new-execution path and then inserts the event at
        /// e.InsertIndex, the same as a new execution.
        /// </summary>
        public override void InitializeForNewDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            this.Initialize(e.Parent, e.InsertIndex, true);
        }
        /// <summary>
        /// The event already belongs to its activity, so nothing is inserted, and the -1 index is
        /// never used.
        /// </summary>
        public override void InitializeForDelayedExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            this.Initialize(e.Parent, -1, false);
        }
        /// <summary>
        /// Same as delayed execution: it rebuilds pages and mode around the existing event without
        /// inserting it.
        /// </summary>
        public override void InitializeForReExecution(SourceCode.Framework.WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            this.Initialize(e.Parent, -1, false);
        }

        public override void Execute(SourceCode.Framework.IWizardHostService host)
        {
            base.Execute(host);
        }

        /// <summary>
        /// Returns true for a null process, or when the listed registered item is present.
        /// Otherwise it returns false only if one of the denied process wizards is registered. A
        /// process with neither kind of wizard returns true.
        /// </summary>
        private bool CanConfig(Process parent)
        {
            if (parent != null)
            {
                // sharepoint process wizard exists
                if (WizardHelper.RegisteredItemExists(parent, new List<string>() { "B8826726-A777-4272-B3F2-7DCBD461B693" }))
                {
                    return true;
                }
                else
                {
                    // not yet looked up the process wizards
                    if (wizardsDenied.Count.Equals(0))
                    {
                        // split up the values by ','
                        wizardsDenied.AddRange(_processWizardsDenied.Split(new char[] { ',' }));
                    }
                    // does it already have one of the 'wrong' process wizards?
                    if (WizardHelper.RegisteredItemExists(parent, wizardsDenied))
                    {
                        return false;
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Process and Activity parents are both checked through the owning process. Any other
        /// parent type yields false.
        /// </summary>
        protected override bool OnCanConfigureInstance(object parent)
        {
            #region Process parent

            if (parent is Process)
            {
                Process process = parent as Process;
                return CanConfig(process);
            }

            #endregion

            #region activity parent

            else if (parent is Activity)
            {
                Process process = (parent as Activity).Process;
                return CanConfig(process);
            }

            #endregion

            #region event parent

            else if (parent is Activity)
            {
                bool canClientEventBeAdded = false;
                canClientEventBeAdded = WizardHelper.CanClientEventBeAddedToActivity(parent as Activity);
                if (!canClientEventBeAdded)
                {
                    return false;
                }

                Activity activity = parent as Activity;
                return CanConfig(activity.Process);
            }

            #endregion
            return false;
        }



        /// <summary>
        /// If the process has no integration definition, the process wizard is created and handed
        /// the shared WizardData. It is inserted at index 0 and shown first, while this wizard is
        /// disabled until it completes. The method returns true in both cases, so the drop always
        /// continues.
        /// </summary>
        protected override bool OnWizardDroppedMustContinue(object parent, IWizardHostService wizardHost)
        {
            #region Does not have Workflow Integration wizard
            	
            // Besides the check, this call stores any found definition in procWizDefinition.
            if (!CheckForProcessWizardDefinition(WizardData.CurrentActivity.Process))
            {
                _processWizard = ConfigurationManager.Wizards["A056A6B3-8EEE-4b42-9D2A-6E55FE509A9D"].CreateInstance() as SourceCode.Workflow.Wizards.SharePoint.WorkflowIntegration.Process.WorkflowIntegrationWizard;
                _processWizard.WizardData = this.WizardData;
                _processWizard.ShowConfigureClientEvent = true;
                // The process wizard is initialized against the current process before it is
                // inserted, so its pages exist when the host navigates to it.
                _processWizard.InitializeWizard(new WizardInitializeArgs(WizardData.CurrentProcess, false, 0));
                wizardHost.InsertWizard(0, _processWizard, WizardData.CurrentProcess);
                wizardHost.FinishButtonBehaviour = WizardHostFinishBehaviour.AfterWizard;
                wizardHost.GotoWizard(_processWizard);
                ((IPropertyWizard)this).Enabled = false;
                // Tells OnActivated to defer GetProcessData until the process wizard has finished.
                _ParentToRunFirst = true;
                return true;
            }

            #endregion

            return true;
        }

        /// <summary>
        /// Runs before the host changes pages, so base.CurrentPage is still the page being left.
        /// The action upgrade is attempted each time the user leaves the action property page.
        /// </summary>
        private void BeforePageNavigation(WizardPage destinationPage)
        {	
            WizardPage previousPage = base.CurrentPage;
             
            if (previousPage == this._actionPropertyPage)
            {
                // only do this once
                this.UpgradeActionItems();
            }		 
        }



        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }

        /// <summary>
        /// Only full mode adjusts pages. The upgrade check runs on every move, while visibility is
        /// recalculated only when moving forward to a page other than the summary. Backward moves
        /// and moves to the summary keep the current visibility.
        /// </summary>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            if (this.InitializationArgs == null)
            {
                WizardPage navigateToPage = destinationPage;
                this.BeforePageNavigation(destinationPage);

                if (direction == Direction.Forward && destinationPage != this._summaryPage)
                {
                    this.GetNextPage(destinationPage);
                }
                return base.OnNavigateToPage(navigateToPage, direction);
            }
            return base.OnNavigateToPage(destinationPage, direction);
        }

        /// <summary>
        /// If any page reports an error, the wizard navigates back to that page and returns false,
        /// so the wizard stays open and nothing is executed.
        /// </summary>
        protected override bool OnFinish(IWizardHostService host)
        {
            try
            {
                WizardPage errorPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
                if (errorPage == null)
                {
                    // The flag is reset first, so the saved value always matches the mode at
                    // finish time, including a switch from Advanced back to Default.
                    this._clientEventItem.RunInAdvancedMode = false;
                    if (this.WizardMode == WizardModes.Advanced)
                    {
                        this._clientEventItem.RunInAdvancedMode = true;
                    }

                    // In the reduced page set the task settings page is never created, so the flag
                    // keeps its earlier value there.
                    if (this._taskSettingsPage != null)
                    {
                        this._clientEventItem.GenerateFormsFlag = this._taskSettingsPage.chkGenerateForms.IsChecked.Value;
                    }

                    // Applies the configuration to the current process and activity before the
                    // event is marked complete. If Execute throws, WizardCompleted stays unchanged
                    // and the catch block reports the error.
                    this._clientEventItem.Execute(WizardData.CurrentProcess, WizardData.CurrentActivity);
                    this._clientEventItem.WizardCompleted = true;
                    // Clearing the arguments means the next run of this definition builds the full
                    // page set.
                    this.InitializationArgs = null;
                    return base.OnFinish(host);
                }
                else
                {
                    OnNavigateToPage(errorPage, Direction.Back);
                    return false;
                }


            }
            catch (Exception e)
            {
                // The message shown is the localized failure text followed directly by the
                // exception's message. Returning false keeps the wizard open.
                string strErrorMessageBoxTitle = this.ResMngr.GetString("errorMessageBoxTitle", this.CI);
                string rstring = this.ResMngr.GetString("errorCouldNotCompleteConfiguration", this.CI);
                rstring += e.Message;

                // Show error dialog
                ModalWindow.ShowMessage(((PropertyWizard)this.Wizard).Host.WindowHandle,
                    this.ResMngr.GetString("errorMessageBoxTitle", this.CI), rstring, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
              
                return false;
            }

        }

        /// <summary>
        /// Executes against the given activity and its process rather than WizardData. It skips
        /// page validation and does not update the mode flag or the forms-generation flag.
        /// </summary>
        public bool CMSOnFinish(IWizardHostService host, Activity activity)
        {
            try
            {
                // Execute the delayed execute
                this._clientEventItem.Execute(activity.Process, activity);
                this._clientEventItem.WizardCompleted = true;

                return base.OnFinish(host);
            }

            catch (Exception e)
            {
                // Reports failures the same way as OnFinish: localized text plus the exception
                // message, then false.
                string strErrorMessageBoxTitle = this.ResMngr.GetString("errorMessageBoxTitle", this.CI);
                string rstring = this.ResMngr.GetString("errorCouldNotCompleteConfiguration", this.CI);
                rstring += e.Message;

                // Show error dialog
                ModalWindow.ShowMessage(((PropertyWizard)this.Wizard).Host.WindowHandle,
                    strErrorMessageBoxTitle, rstring, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });

                return false;
            }
        }

        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // this is the wizard we want to inherit setting from
            if (this.CheckForProcessWizardDefinition(WizardData.CurrentProcess))
            {
                // Returns the first integration definition in the process, which is the same one
                // the check above found.
                WFIntegrationPropertyWizardDefinition pwDef = this.WFIntegrationPropertyWizardDefinition(WizardData.CurrentProcess);
                if (pwDef != null)
                {
                    // we should set the site url for the client event to the site url for the 
                    // workflow integration process.
                    ClientEventItem.SiteURL = pwDef.SiteURL.Clone<K2Field>();
                }
            }

            // do we need to run the parent first?
            if (_ParentToRunFirst)
            {
                // While the process wizard has not completed, this activation pulls no process
                // data. A later activation after completion does.
                if (_processWizard.Status == WizardStatus.Complete)
                {
                    GetProcessData(WizardData.CurrentActivity);
                }
            }
            else
            {
                GetProcessData(WizardData.CurrentActivity);
            }
        }

        /// <summary>
        /// The order matters: pages must exist before their visibility is set, and they are added
        /// to the wizard only after both steps.
        /// </summary>
        private void SetPages()
        {
            this.InitializePages();
            this.InitializePagesForDisplay();
            this.AddPages();

        }

        #endregion Base Overrides

        #region Pages
        /// <summary>
        /// Creates instances of each Page object.
        /// </summary>
        private void InitializePages()
        {
            // The reduced set contains only the action and outcome pages, so every method that
            // touches other pages checks InitializationArgs first.
            if (this.InitializationArgs != null)
            {
                this._actionPropertyPage = new SourceCode.Workflow.Wizards.Outcome.ActionPropertyPage(this._clientEvent, typeof(SharePointOutcomeAction));
                this._actionPropertyPage.PageHelpIndex = "18005";

                this._outcomePropertyPage = new SourceCode.Workflow.Wizards.Outcome.OutcomePropertyPage(this._clientEvent);
                this._outcomePropertyPage.PageHelpIndex = "18006";
            }
            else
            {
                this._welcomePage = new WelcomePage();
                this._taskSettingsPage = new TaskSettingsPage(this._clientEvent);
                this._networkSourceSettingsPage = new ASPNETNetworkSourceSettingsPage(this._clientEvent);
                this._eventHeaderPage = new SourceCode.Workflow.Wizards.Notification.EventHeaderPage(this._clientEvent.EventItem);
                this._eventNotificationPage = new SourceCode.Workflow.Wizards.Notification.EventNotificationPage463(
                    this._clientEvent, Resource.lblWizardHeader);
                this._actionPropertyPage = new SourceCode.Workflow.Wizards.Outcome.ActionPropertyPage(this._clientEvent, typeof(SharePointOutcomeAction));
                this._actionPropertyPage.PageHelpIndex = "18005";

                this._outcomePropertyPage = new SourceCode.Workflow.Wizards.Outcome.OutcomePropertyPage(this._clientEvent);
                this._outcomePropertyPage.PageHelpIndex = "18006";

                this._defaultActionSelectionPage = new DefaultActionSelectionPage(this._clientEvent);
                this._summaryPage = new SummaryPage(this._clientEvent);
                this._aspnetDataSourceSelectionPage = new DataSourceSelectionPage(this._clientEvent);
                // The data source page is given the event item's SmartObject, data field and XML
                // field collections from ASPNETSinglePageGenerationProperties, plus the current
                // process.
                this._aspnetDataSourceSelectionPage.SmartObjects = this._clientEvent.EventItem.ASPNETSinglePageGenerationProperties.SmartObjects;
                this._aspnetDataSourceSelectionPage.DataFields = this._clientEvent.EventItem.ASPNETSinglePageGenerationProperties.DataFields;
                this._aspnetDataSourceSelectionPage.XmlFields = this._clientEvent.EventItem.ASPNETSinglePageGenerationProperties.XmlFields;
                this._aspnetDataSourceSelectionPage.CurrentProcess = this.WizardData.CurrentProcess;

                this._aspnetDataSourceSelectionPage.PageHelpIndex = "18007";

                this._aspnetDataSourceSelectionPage.MenuTitle = GetResString("lblWizardHeader");
                this._startActionPage = new StartActionPage(this._clientEvent);
                // The start action page uses the credential cache held in WizardData.
                this._startActionPage.GlobalCredentialCache = WizardData.GlobalCredentialCache;
                this._aspnetLayoutSelectionPage = new LayoutSelectionPage(this._clientEvent, this._clientEvent.EventItem.ASPNETSinglePageGenerationProperties.Layout);
                this._aspnetDataSourceSelectionPage.PageHelpIndex = "18008";
                this._aspnetSettingsPage = new ASPNETSettingsPage(this._clientEvent);
            }
        }

        /// <summary>
        /// This method will display all of the initial pages
        /// </summary>
        private void InitializePagesForDisplay()
        {
            // Resets the full page set to its starting state. Task settings, start action and
            // summary are shown, and all ASP.NET and network-source pages are hidden. Header,
            // notification, action and outcome pages keep whatever state they already have.
            if (this.InitializationArgs != null)
            {
                return;
            }

            this._taskSettingsPage.Visible = true;
            this._taskSettingsPage.Enabled = true;
            this._startActionPage.Visible = true;
            this._startActionPage.Enabled = true;

            // ASPNET
            this._aspnetDataSourceSelectionPage.Visible = false;
            this._aspnetDataSourceSelectionPage.Enabled = false;

            this._aspnetLayoutSelectionPage.Visible = false;
            this._aspnetLayoutSelectionPage.Enabled = false;

            this._networkSourceSettingsPage.Visible = false;
            this._networkSourceSettingsPage.Enabled = false;

            this._aspnetSettingsPage.Visible = false;
            this._aspnetSettingsPage.Enabled = false;

            this._summaryPage.Enabled = true;
            this._summaryPage.Visible = true;

        }

        /// <summary>
        /// This method will determine what the next page will look like and
        /// make the page visable and enabled.
        /// </summary>
        private void GetNextPage(WizardPage destinationPage)
        {
            // Moving forward to the task settings page after WizardData.ActionSelectionChanged
            // resets visibility and sets _newActionSelected. That skips the toggling block below
            // for this step.
            if (destinationPage is TaskSettingsPage)
            {
                if (WizardData.ActionSelectionChanged)
                {
                    InitializePagesForDisplay();
                    this._newActionSelected = true;
                }
                else
                {
                    this._newActionSelected = false;
                }
            }
            else
            {
                this._newActionSelected = false;
            }
            // set smartobjects
            if (this.InitializationArgs == null)
            {
                // The data source page switches to SmartObject mode only when the task form source
                // is ServerSmartObject.
                this._aspnetDataSourceSelectionPage.UseSmartObjects = this.ClientEventItem.TaskForm.FormsSource == FormsSources.ServerSmartObject;
            }
            // Visibility is recalculated only once a site URL design-time value exists and no new
            // action selection is pending.
            if (ClientEventItem.SiteURL.DesignTimeValue != String.Empty && !_newActionSelected)
            {
                // Every forms page is hidden first, and only the pages the current settings need
                // are shown again. A page left over from an earlier forms source therefore does
                // not stay visible.
                DisableAllFormsPages();

                // make's sure the start app page is hidden if no custom forms are being generated
                if (ClientEventItem.TaskForm.FormsTechnology == FormsTechnologies.Forms)
                {
                    this._startActionPage.Enabled = true;
                    this._startActionPage.Visible = true;
                    if (destinationPage is DataSourceSelectionPage && ClientEventItem.TaskForm.FormsSource == FormsSources.ServerNetworkFolder)
                    {
                        this._networkSourceSettingsPage.Enabled = true;
                        this._networkSourceSettingsPage.Visible = true;
                    }
                    else if (ClientEventItem.TaskForm.FormsSource == FormsSources.Browser)
                    {
                        // Do Nothing;
                    }
                    else if (ClientEventItem.TaskForm.FormsSource == FormsSources.ServerSmartObject)
                    {
                        this._aspnetDataSourceSelectionPage.Enabled = true;
                        this._aspnetDataSourceSelectionPage.Visible = true;

                        this._aspnetLayoutSelectionPage.Enabled = true;
                        this._aspnetLayoutSelectionPage.Visible = true;

                        // If we're using smart objects.. there is NO RETRY!
                        this._startActionPage.Enabled = false;
                        this._startActionPage.Visible = false;
                    }
                    else if (ClientEventItem.TaskForm.FormsSource == FormsSources.K2Server)
                    {
                        // For this source, the start action page is hidden when the default form
                        // type is Browser, and stays shown otherwise.
                        if (ClientEventItem.TaskForm.DefaultFormType.Equals(DefaultFormTypes.Browser))
                        {
                            this._startActionPage.Enabled = false;
                            this._startActionPage.Visible = false;
                        }                        
                    }
                    // Shows the network source page for Forms technology with a network folder
                    // source, whatever the destination page is.
                    if (ClientEventItem.TaskForm.FormsSource == FormsSources.ServerNetworkFolder && ClientEventItem.TaskForm.FormsTechnology == FormsTechnologies.Forms)
                    {
                        this._networkSourceSettingsPage.Enabled = true;
                        this._networkSourceSettingsPage.Visible = true;
                    }

                }
                else if (ClientEventItem.TaskForm.FormsTechnology == FormsTechnologies.InfoPath)
                {
                    // For InfoPath technology, only the network source page can be shown. The
                    // start action page stays hidden from DisableAllFormsPages.
                    if (ClientEventItem.TaskForm.FormsSource == FormsSources.ServerNetworkFolder)
                    {
                        this._networkSourceSettingsPage.Enabled = true;
                        this._networkSourceSettingsPage.Visible = true;
                    }
                }

                // The action and outcome pages are forced visible when they are the destination,
                // so this method never hides the page that is about to be shown.
                if (destinationPage == this._actionPropertyPage)
                {
                    this._actionPropertyPage.Visible = true;
                    this._actionPropertyPage.Enabled = true;
                }
                if (destinationPage == this._outcomePropertyPage)
                {
                    this._outcomePropertyPage.Visible = true;
                    this._outcomePropertyPage.Enabled = true;
                }
            }
        }

        /// <summary>
        /// This method will display each page in the order established in the method.
        /// </summary>
        private void AddPages()
        {
            // The order of adding is the navigation order. The helper may append a destination
            // page before the summary is added, so the summary remains last in full mode.
            if (this.InitializationArgs != null)
            {
                base.Pages.Add(this._actionPropertyPage);
                base.Pages.Add(this._outcomePropertyPage);
                WizardHelper.AddDestinationPageInWizardIfNeeded(this._clientEvent.Activity, this.Pages);
            }
            else
            {
                base.Pages.Add(this._welcomePage);
                base.Pages.Add(this._taskSettingsPage);
                base.Pages.Add(this._startActionPage);
                base.Pages.Add(this._aspnetDataSourceSelectionPage);
                base.Pages.Add(this._aspnetLayoutSelectionPage);
                base.Pages.Add(this._aspnetSettingsPage);
                base.Pages.Add(this._networkSourceSettingsPage);
                base.Pages.Add(this._eventHeaderPage);
                base.Pages.Add(this._eventNotificationPage);
                base.Pages.Add(this._actionPropertyPage);
                base.Pages.Add(this._outcomePropertyPage);
                base.Pages.Add(this._defaultActionSelectionPage);
                WizardHelper.AddDestinationPageInWizardIfNeeded(this._clientEvent.Activity, this.Pages);
                base.Pages.Add(this._summaryPage);
            }
        }

        /// <summary>
        /// Hides the five forms-related pages, including start action. It does nothing in reduced
        /// mode, where those pages do not exist.
        /// </summary>
        private void DisableAllFormsPages()
        {
            if (this.InitializationArgs == null)
            {
                this._networkSourceSettingsPage.Enabled = false;
                this._networkSourceSettingsPage.Visible = false;

                this._aspnetDataSourceSelectionPage.Visible = false;
                this._aspnetDataSourceSelectionPage.Enabled = false;

                this._aspnetLayoutSelectionPage.Visible = false;
                this._aspnetLayoutSelectionPage.Enabled = false;

                this._aspnetSettingsPage.Enabled = false;
                this._aspnetSettingsPage.Visible = false;

                this._startActionPage.Enabled = false;
                this._startActionPage.Visible = false;
            }

        }

        #endregion Pages

        #region Local Methods

        /// <summary>
        /// Unlike the error-message lookups, this passes no culture argument.
        /// </summary>
        private string GetResString(string field)
        {
            return this.ResMngr.GetString(field);
        }

        /// <summary>
        /// Returns true at the first PublishingServerEvent found in any activity of the process. A
        /// process with no activities or no events yields false.
        /// </summary>
        private bool DoesPublishingEventExist(Process Process)
        {
            foreach (Activity acti in Process.Activities)
            {
                foreach (SourceCode.Workflow.Authoring.Event eve in acti.Events)
                {
                    if (eve is SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// checks for and gets the sharepoint Process definition
        /// </summary>
        /// <param name="process">The process object in which to find the definition</param>
        /// <returns>true if the definition was found</returns>
        private bool CheckForProcessWizardDefinition(Process process)
        {
            // Stores the first integration definition found in procWizDefinition. When none is
            // found, procWizDefinition keeps its earlier value. Any exception, including one
            // raised for a null process, makes the result false.
            try
            {
                if (process.WizardDefinition == null)
                {
                    return false;
                }

                foreach (SourceCode.Framework.PropertyWizardDefinition def in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (def is WFIntegrationPropertyWizardDefinition)
                    {
                        this.procWizDefinition = def as WFIntegrationPropertyWizardDefinition;
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// gets the sharepoint Process definition
        /// </summary>
        /// <param name="process">The process object in which to find the definition</param>
        /// <returns>The definition, or null if not found</returns>
        private WFIntegrationPropertyWizardDefinition WFIntegrationPropertyWizardDefinition(Process process)
        {
            // Returns the first integration definition, or null when there is none, when
            // WizardDefinition is null, or when reading the definitions throws.
            try
            {
                if (process.WizardDefinition == null)
                {
                    return null;
                }

                foreach (SourceCode.Framework.PropertyWizardDefinition def in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (def is WFIntegrationPropertyWizardDefinition)
                    {
                        return def as WFIntegrationPropertyWizardDefinition;
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The publishing rule is chosen when any activity of the process holds a publishing event
        /// or the event item is a moderation item. Otherwise the integration rule is used.
        /// </summary>
        internal void AddCodeFiles(Activity activity)
        {
            // if we're inside moderation, use the publishing code files
            if (DoesPublishingEventExist(activity.Process) || this._clientEventItem.IsModeration)
            {
                this.AddPublishingCodeFiles(activity);
            }
            else
            {
                this.AddWorkflowIntegrationCodeFiles(activity);
            }
        }

        /// <summary>
        /// Assigns a rule only when the activity has none. An existing succeeding rule of any type
        /// is left in place.
        /// </summary>
        private void AddWorkflowIntegrationCodeFiles(Activity activity)
        {
            Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule defaultSucceedingRule = new Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule();
            if (activity.SucceedingRule != null)
            {
                if (activity.SucceedingRule is Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule)
                {
                    defaultSucceedingRule = (Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule)activity.SucceedingRule;
                }
                else
                {
                    defaultSucceedingRule = new Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule();
                }
            }
            else
            {
                defaultSucceedingRule = new Design.SharePoint.WorkflowIntegration.Client.SucceedingRule.WorkflowIntegrationDefaultSucceedingRule();
            }

            if (activity.SucceedingRule == null)
            {
                activity.SucceedingRule = defaultSucceedingRule;
            }
        }

        /// <summary>
        /// Always assigns a rule. An existing publishing rule is kept as the same object, and any
        /// other rule is replaced by a new publishing rule.
        /// </summary>
        private void AddPublishingCodeFiles(Activity activity)
        {
            Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule defaultSucceedingRule = new Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule();
            if (activity.SucceedingRule != null)
            {
                if (activity.SucceedingRule is Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule)
                {
                    defaultSucceedingRule = (Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule)activity.SucceedingRule;
                }
                else
                {
                    defaultSucceedingRule = new Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule();
                }
            }
            else
            {
                defaultSucceedingRule = new Design.SharePoint.SucceedingRule.WorkflowIntegrationPublishinSucceedingRule();
            }

            activity.SucceedingRule = defaultSucceedingRule;
        }

        /// <summary>
        /// Returns true when any integration definition has SelectedAction equal to 1. Each
        /// definition visited is stored in procWizDefinition, so after the call it holds the last
        /// one checked.
        /// </summary>
        private bool HasPublishingWorkflowIntegration()
        {
            try
            {
                if (WizardData.CurrentProcess.WizardDefinition == null)
                {
                    return false;
                }

                foreach (SourceCode.Framework.PropertyWizardDefinition def in this.WizardData.CurrentProcess.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (def is WFIntegrationPropertyWizardDefinition)
                    {
                        this.procWizDefinition = def as WFIntegrationPropertyWizardDefinition;
                        if (this.procWizDefinition.SelectedAction == 1)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A null activity does nothing. A missing event item is created so that the site URL and
        /// forms settings have somewhere to go.
        /// </summary>
        public void GetProcessData(Activity act)
        {
            if (act == null)
            {
                return;
            }
            if (this._clientEventItem == null)
            {
                this._clientEventItem = new SharePointEventItem();
            }

            this.CheckForProcessWizardDefinition(act.Process);
            if (this.procWizDefinition != null && procWizDefinition.SiteURL.DesignTimeValue != String.Empty)
            {
                K2Field pwSiteURLField = new K2Field(this);
                // Only the first part of the process site URL is copied. For example, a process
                // field made of two parts gives the event a site URL with just the first part.
                ClientEventItem.SiteURL.Parts.Clear();
                ClientEventItem.SiteURL.Parts.Add(procWizDefinition.SiteURL.Parts[0]);

                ClientEventItem.IsModeration = this.procWizDefinition.IsModeration;

                // If this is not more than in wizard changes then ignore this setting.
                if (!ClientEventItem.WizardCompleted)
                {
                    if (procWizDefinition.FormsTechnology == FormsTechnologies.Forms)
                    {
                        ClientEventItem.TaskForm.FormsTechnology = FormsTechnologies.Forms;
                    }
                    else
                    {
                        ClientEventItem.TaskForm.FormsTechnology = FormsTechnologies.InfoPath;
                    }
                }
            }
        }

        /// <summary>
        /// For a Process parent, a new event is created and the activity comes from
        /// WizardHelper.GetEventActivity. For an Activity parent, a new event is created in that
        /// activity. For a SharePointEvent parent, that event is reused, and its own activity and
        /// process become current.
        /// </summary>
        private void GetK2Context(object parent)
        {
            this._clientEvent = null;
            if (parent is Process)
            {
                this._clientEvent = new SharePointEvent();
                WizardData.CurrentProcess = parent as Process;
                WizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);

            }
            else if (parent is Activity)
            {
                this._clientEvent = new SharePointEvent();
                WizardData.CurrentActivity = parent as Activity;
                WizardData.CurrentProcess = WizardData.CurrentActivity.Process;
            }
            else if (parent is SharePointEvent)
            {
                this._clientEvent = parent as SharePointEvent;
                WizardData.CurrentActivity = this._clientEvent.Activity;
                WizardData.CurrentProcess = WizardData.CurrentActivity.Process;
            }
            // Links the event to this wizard's definition, which also carries InitializationArgs.
            this._clientEvent.WizardDefinition = this.Definition;
        }
        /// <summary>
        /// Any batch-processed action with a DefaultOutcomeAction item triggers the upgrade, and
        /// then every DefaultOutcomeAction item is converted, batch-processed or not. If the code
        /// files already carry the marker text, the method stops there. Otherwise the user is
        /// asked; Yes clears and regenerates the code files of the event, its actions, the activity
        /// succeeding rule and the process finish rule. No keeps the converted actions with their
        /// old code.
        /// </summary>
        private void UpgradeActionItems()
        {
            bool isUpgrade = false;
            // check to see if we need to
            foreach (EventAction act in _clientEvent.Actions)
            {
                if (act.BatchProcessed && act.ActionItem is Design.Outcome.DefaultOutcomeAction)
                {
                    isUpgrade = true;
                }                    
            }

            if (isUpgrade)
            {
                // do it
                foreach (EventAction act in _clientEvent.Actions)
                {
                    if (act.ActionItem is Design.Outcome.DefaultOutcomeAction)
                    {
                       act.ActionItem = Design.DesignHelper.Convert<SharePointOutcomeAction>(act.ActionItem);
                    }                    
                }
                if (HasSharePointActionItemCodeFiles())
                {
                    return;
                }
                if (ModalWindow.ShowMessage(base.Host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningUpdateDesignTemplatesTitle, String.Format(Resource.warningUpdateDesignTemplates, Environment.NewLine), new ModalWindowButtonTypes[2] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No }) == ModalWindowButtonTypes.Yes)
                {
                    foreach (ExecutableItem ei in  _clientEvent.ExecutableItems)
                    {
                        // clear design code
                        if ((ei.Extender != null))
                        {
                            if (ei.Extender.CodeFiles != null)
                            {
                                ei.Extender.CodeFiles.Clear();
                            }
                        }
                        if (ei != null)
                        {
                            // regen design code
                            ei.PrepareCodeFiles();
                        }
                    }

                    // handle the actions
                    foreach (EventAction act in _clientEvent.Actions)
                    {
                        foreach (ExecutableItem ei in act.ExecutableItems)
                        {
                            // clear design code
                            if ((ei.Extender != null))
                            {
                                if (ei.Extender.CodeFiles != null)
                                {
                                    ei.Extender.CodeFiles.Clear();
                                }
                            }
                            if (ei != null)
                            {
                                // regen design code
                                ei.PrepareCodeFiles();
                            }
                        }
                    }

                    // handle the association rule
                    if ((WizardData.CurrentActivity.SucceedingRule.Extender != null))
                    {
                        if (WizardData.CurrentActivity.SucceedingRule.Extender.CodeFiles != null)
                        {
                            WizardData.CurrentActivity.SucceedingRule.Extender.CodeFiles.Clear();
                        }
                    }
                    if (WizardData.CurrentActivity.SucceedingRule != null)
                    {
                        WizardData.CurrentActivity.SucceedingRule.PrepareCodeFiles();
                    }

                    // handle the finish rule
                    if ((WizardData.CurrentProcess.FinishRule.Extender != null))
                    {
                        if (WizardData.CurrentProcess.FinishRule.Extender.CodeFiles != null)
                        {
                            WizardData.CurrentProcess.FinishRule.Extender.CodeFiles.Clear();
                        }
                    }
                    if (WizardData.CurrentProcess.FinishRule != null)
                    {
                        WizardData.CurrentProcess.FinishRule.PrepareCodeFiles();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the text "scheduleVersion" appears in a code file of the event's
        /// executable items and in a code file of some action's executable items. An event with the
        /// marker but no actions returns false, which leads to the regeneration prompt. Each break
        /// ends only the scan of the current item's files.
        /// </summary>
        private bool HasSharePointActionItemCodeFiles()
        {
            bool isSharePointDesignCode = false;
            foreach (ExecutableItem ei in _clientEvent.ExecutableItems)
            {
                // look for sharepoint design code
                if ((ei.Extender != null))
                {
                    if (ei.Extender.CodeFiles != null)
                    {
                        foreach (CodeFile cf in ei.Extender.CodeFiles)
                        {
                            if (cf.Content.Contains("scheduleVersion"))
                            {
                                isSharePointDesignCode = true;
                                break;
                            }
                        }
                    }
                }
            }
            if (!isSharePointDesignCode)
            {
                return false;
            }

            isSharePointDesignCode = false;
            // handle the actions
            foreach (EventAction act in _clientEvent.Actions)
            {
                foreach (ExecutableItem ei in act.ExecutableItems)
                {
                    // look for sharepoint design code
                    if ((ei.Extender != null))
                    {
                        if (ei.Extender.CodeFiles != null)
                        {
                            foreach (CodeFile cf in ei.Extender.CodeFiles)
                            {
                                if (cf.Content.Contains("scheduleVersion"))
                                {
                                    isSharePointDesignCode = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (!isSharePointDesignCode)
            {
                return false;
            }

            return true;
        }

        #endregion Local Methods

        /// <summary>
        /// Only the full page set has a task settings page, so mode changes are ignored in reduced
        /// mode.
        /// </summary>
        private void SPIntegrationClientWizard_WizardModeChanged(object sender, EventArgs e)
        {
            if (this.InitializationArgs == null)
                this._taskSettingsPage.ToggleControlsForWizardMode();
        }
    }
}
