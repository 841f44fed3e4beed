/*
 * Provides the main wizard that adds a sites event to a process activity or reopens one. Each
 * initialization path resolves the sites property wizard definition, then creates a new SitesEvent
 * or takes the event from the parent. For a new event, it inserts the event into the activity and
 * sets the event name to a single part holding the event's current name. Most paths then
 * initialize the shared WizardData mode from the wizard status and the definition's
 * RunAdvancedMode, build a SitesCommon helper with false, and subscribe to mode changes so the
 * pages can be prepared again. Execute passes the host to the helper, Finish is blocked while any
 * page reports an error, and the wizard can be configured only on a process or on an activity that
 * has no sites event yet.
 */
using System;
using System.Drawing;
using System.Net;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Design;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces
{
    #region SitesWizard

    /// <summary>
    /// These attributes supply the toolbox icon resource, the resource keys for the display name
    /// and description, and the configuration name the wizard is registered under.
    /// </summary>
    [ToolboxBitmap(typeof (SitesWizard), "Resources.SharePointSitesAndWorkspaces.ico")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources", "labelProcessWizardDisplayName",
        typeof (SitesWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources", "labelProcessWizardDescription",
        typeof (SitesWizard))]
    [ConfigurationName("A017B73E-3D11-464a-B5A3-F24F26E90B10")]
    public class SitesWizard : Wizard
    {
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources";
        public static bool ActionSelectionChanged;

        #region Private Properties

        SitesEvent _clientEvent;
        Activity _activity;
        SitesCommon _sitesCommon;
        /// <summary>
        /// Every initialization path resolves this definition first, because its RunAdvancedMode
        /// value decides the starting wizard mode.
        /// </summary>
        SitesPropertyWizardDefinition _propWizdefinition;
        SitesEventItem _clientEventItem;
        ResManager _resMngr;
        CredentialCache _wizardCredentials;
        /// <summary>
        /// Shared with SitesCommon and filled in by the context lookup with the current process and
        /// activity.
        /// </summary>
        private WizardData _wizardData = new WizardData();

        #endregion

        #region Protected Properties

        public SitesPropertyWizardDefinition PropWizDefinition
        {
            get { return _propWizdefinition; }
            set { _propWizdefinition = value; }
        }

        public SitesEventItem ClientEventItem
        {
            get { return _clientEventItem; }
        }

        public ResManager ResMngr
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

        public System.Globalization.CultureInfo CI
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Gets or sets the credentials to use on web service calls.
        /// </summary>
        public CredentialCache WizardCredentials
        {
            get
            {
                if (_wizardCredentials == null)
                {
                    _wizardCredentials = new CredentialCache();
                }
                return _wizardCredentials;
            }
            set { _wizardCredentials = value; }
        }

        /// <summary>
        /// Gets or sets the wizard data.
        /// </summary>
        /// <value>The wizard data.</value>
        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        #endregion

        #region Constructor

        public SitesWizard()
        {
            // Definition must be a SitesWizardDefinition, because the initialization paths cast
            // the event's WizardDefinition back to that type.
            Definition = new SitesWizardDefinition();
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Initializes from a parent object. An insertIndex of -1 uses the parent as the event; any
        /// other index inserts the event built by the context lookup into the current activity at
        /// that position.
        /// </summary>
        private void Initialize(object parent, int insertIndex, bool AddBase)
        {
            if (parent != null)
            {
                //get a handle on the context CALRELIO provides
                GetK2Context(parent);
                // Resolved here because RunAdvancedMode is read when the wizard mode is
                // initialized below.
                _propWizdefinition = GetPropertyWizardDefintion();

                if (insertIndex == -1)
                {
                    _clientEvent = parent as SitesEvent;
                }
                else
                {
                    // This relies on the context lookup having set CurrentActivity; for a parent
                    // that is not a process, activity or sites event, CurrentActivity keeps its
                    // earlier value.
                    WizardData.CurrentActivity.Events.Insert(insertIndex, _clientEvent);
                }

                //get a handle on the event and initialize objects
                _clientEventItem = _clientEvent.EventItem;

                // The mode is set before the pages are built, so the helper builds the pages for
                // the correct mode.
                _wizardData.InitializeWizardMode(this, this.Status, _propWizdefinition.RunAdvancedMode);

                _sitesCommon = new SitesCommon(ClientEventItem, _clientEvent, PropWizDefinition, WizardData, this);
                _sitesCommon.InitializePages(false);

                // Register for wizard mode changed
                WizardModeChanged += SitesWizard_WizardModeChanged;
            }
        }

        /// <summary>
        /// Calls the base class implementation of the <b>InitializeForNewExecution</b> method,
        /// then adds a new sites event to the activity and initializes the wizard pages.
        /// </summary>
        /// <param name="e"></param>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);

            //prep work
            _propWizdefinition = GetPropertyWizardDefintion();

            //get a handle on the event and initialize objects
            _activity = WizardHelper.GetEventActivity(e.Parent);
            // A fresh event and its item are created here; both are handed to the helper after the
            // event joins the activity.
            _clientEvent = new SitesEvent();
            _clientEventItem = _clientEvent.EventItem;

            //start adding to the CALRELIO process
            _activity.Events.Insert(e.InsertIndex, _clientEvent);
            // The event points at this wizard's definition so that the casts below succeed.
            // Clearing the parts and adding one value part leaves the name as exactly one part;
            // for example, a name made of three parts becomes a single part holding the event's
            // Name.
            _clientEvent.WizardDefinition = Definition;
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));

            _wizardData.InitializeWizardMode(this, this.Status, _propWizdefinition.RunAdvancedMode);

            // The helper receives the new event, its item, the property definition and the shared
            // WizardData.
            _sitesCommon = new SitesCommon(ClientEventItem, _clientEvent, PropWizDefinition, WizardData, this);
            _sitesCommon.InitializePages(false);

            // Register for wizard mode changed
            WizardModeChanged += SitesWizard_WizardModeChanged;
        }

        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            // Performs the insertion and naming steps of InitializeForNewExecution, without the
            // mode setup, the helper or the page setup.
            base.InitializeForNewDelayedExecution(e);

            //prep work
            _propWizdefinition = GetPropertyWizardDefintion();

            //get a handle on the event and initialize objects
            _activity = WizardHelper.GetEventActivity(e.Parent);
            _clientEvent = new SitesEvent();
            _clientEventItem = _clientEvent.EventItem;

            //start adding to the CALRELIO process
            _activity.Events.Insert(e.InsertIndex, _clientEvent);
            // As for a new execution, the definition is attached before the name parts are
            // rewritten through the cast.
            _clientEvent.WizardDefinition = Definition;
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));
           
        }

        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);

            //prep work
            _propWizdefinition = GetPropertyWizardDefintion();

            //get a handle on the event and initialize objects
            if (e.Parent is SitesEvent)
            {
                // When the parent is a SitesEvent, that event is edited; otherwise _clientEvent
                // and its item keep whatever values they already had.
                _clientEvent = e.Parent as SitesEvent;
                _clientEventItem = _clientEvent.EventItem;
               
            }

            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));

            // From here on, the steps match the new-execution path: mode, helper with false, and
            // pages.
            _wizardData.InitializeWizardMode(this, this.Status, _propWizdefinition.RunAdvancedMode);

            _sitesCommon = new SitesCommon(ClientEventItem, _clientEvent, PropWizDefinition, WizardData, this);
            _sitesCommon.InitializePages(false);

            // Register for wizard mode changed
            WizardModeChanged += SitesWizard_WizardModeChanged;
        }

        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);

            //prep work
            _propWizdefinition = GetPropertyWizardDefintion();

            //get a handle on the event and initialize objects
            if (e.Parent is SitesEvent)
            {
                // Re-execution edits the existing event taken from the parent instead of inserting
                // a new one.
                _clientEvent = e.Parent as SitesEvent;
                _clientEventItem = _clientEvent.EventItem;
            }

            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SitesWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));

            // The mode is initialized from the current status, so a re-execution can start in a
            // different mode than the first run.
            _wizardData.InitializeWizardMode(this, this.Status, _propWizdefinition.RunAdvancedMode);

            _sitesCommon = new SitesCommon(ClientEventItem, _clientEvent, PropWizDefinition, WizardData, this);
            _sitesCommon.InitializePages(false);

            // Register for wizard mode changed
            WizardModeChanged += SitesWizard_WizardModeChanged;
        }

        #endregion

        #region Execute

        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
            // The helper exists only after a path that builds it, such as
            // InitializeForNewExecution; InitializeForNewDelayedExecution does not build it, hence
            // the null check.
            if (_sitesCommon != null)
            {
                _sitesCommon.WizardHost = host;
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Owned objects are disposed only on an explicit dispose; the references below are
            // cleared in both cases.
            if (disposing)
            {
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (_wizardData != null)
                {
                    _wizardData.Dispose();
                }
                if (_sitesCommon != null)
                {
                    _sitesCommon.Dispose();
                }
            }

            _clientEvent = null;
            _activity = null;
            _sitesCommon = null;
            _propWizdefinition = null;
            _clientEventItem = null;
            _resMngr = null;
            _wizardCredentials = null;
            

            base.Dispose(disposing);
            // always the very last line in Dispose
        }
        #endregion 

        #region OnCanConfigureInstance

        protected override bool OnCanConfigureInstance(object parent)
        {
            // A process parent can always be configured.
            if (parent is Process)
            {
                return true;
            }

            // The sites events are counted on the parent passed in here.
            if (parent is Activity && CheckExistingEvents(parent as Activity) == 0)
            {
                // An activity can be configured only when it holds no sites event. For example, an
                // activity with one SitesEvent gives a count of 1 and falls through to false; any
                // other parent type also returns false.
                return true;
            }

            return false;
        }
        #endregion

        #region OnNext

        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }
        #endregion

        #region OnNavigateToPage

        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            return base.OnNavigateToPage(destinationPage, direction);
        }
        #endregion

        #region OnFinish

        protected override bool OnFinish(IWizardHostService host)
        {
            // A null result means no page in Pages reports an error, so the wizard can finish.
            WizardPage errorPage = WizardHelper.GetErrorPage(Host, Pages);
            if (errorPage == null)
            {
                return true;
            }

            // Moves back to the page that reports the error; returning false keeps the wizard
            // open.
            OnNavigateToPage(errorPage, Direction.Previous);
            return false;
        }
       
        #endregion

        #region OnCancel

        protected override bool OnCancel(IWizardHostService host)
        {
            return base.OnCancel(host);
        }
        #endregion

        #region OnActivated

        protected override void OnActivated()
        {
            base.OnActivated();
        }
        #endregion

        #region Private Methods

        private SitesPropertyWizardDefinition GetPropertyWizardDefintion()
        {
            // The first SitesPropertyWizardDefinition in the list wins. If the list has none, a
            // new default instance is returned without being added to the list, so each such call
            // yields a separate object.
            foreach (PropertyWizardDefinition propWizDefinition in Definition.PropertyWizardDefinitions)
            {
                if (propWizDefinition is SitesPropertyWizardDefinition)
                {
                    return propWizDefinition as SitesPropertyWizardDefinition;
                }
            }
            return new SitesPropertyWizardDefinition();
        }

        /// <summary>
        /// Counts the existing SitesEvent instances in the given Activity.
        /// </summary>
        private int CheckExistingEvents(Activity activity)
        {
            // Returns 0 when no activity is given.
            int existingEventCount = 0;

            // Only SitesEvent instances are counted; for example, an activity with two other
            // events and one sites event gives 1.
            if (activity != null)
            {
                foreach (Authoring.Event currentEvent in activity.Events)
                {
                    if (currentEvent is SitesEvent)
                    {
                        existingEventCount++;
                    }
                }
            }
            return existingEventCount;
        }

        private void GetK2Context(object parent)
        {
            //instantiate a new client event
            _clientEvent = new SitesEvent();

            //get CALRELIO context for this wizard
            if (parent is Process)
            {
                // For a process parent, the process is stored and the activity is found through
                // WizardHelper.
                WizardData.CurrentProcess = parent as Process;
                WizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);
            }
            else if (parent is Activity)
            {
                // For an activity parent, the process is read from the activity.
                WizardData.CurrentActivity = parent as Activity;
                WizardData.CurrentProcess = WizardData.CurrentActivity.Process;
            }
            else if (parent is SitesEvent)
            {
                // An existing event replaces the fresh one created above. For any other parent
                // type, the fresh event is kept and the process and activity are left unchanged.
                _clientEvent = parent as SitesEvent;
                WizardData.CurrentActivity = (_clientEvent as Event).Activity;
                WizardData.CurrentProcess = WizardData.CurrentActivity.Process;
            }

            (_clientEvent as Authoring.Event).WizardDefinition = Definition;
        }
        /// <summary>
        /// Handles the WizardModeChanged event of the SitesWizard control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        void SitesWizard_WizardModeChanged(object sender, EventArgs e)
        {
            // The mode is stored first so that the helper reads the new mode while it prepares the
            // pages again.
            _wizardData.CurrentWizardMode = WizardMode;
            _sitesCommon.InitializePagesForDisplay();
        }

        #endregion
    }
    #endregion //SitesWizard
}
