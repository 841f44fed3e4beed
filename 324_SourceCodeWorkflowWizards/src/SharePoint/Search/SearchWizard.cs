/*
 * Creates or edits a SharePoint search event inside a workflow process through a six-page wizard.
 * Each InitializeFor entry point does the same setup: it makes a fresh CredentialCache, picks the
 * search property wizard definition, resolves the SearchEvent and its EventItem, resets the event
 * name, and then builds the pages. The pages share that event, item, definition and credential
 * cache. Execute hands the host to the source, query and destination pages before the base run.
 * OnFinish refuses to finish while an error page exists and moves to that page instead.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Linq.Expressions;
using System.ServiceModel.Description;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Search;
using System.Security.Principal;
using System.Windows;
using System.Net;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Search.Pages;
using SourceCode.SmartObjects.Management;
using SourceCode.Configuration;



namespace SourceCode.Workflow.Wizards.SharePoint.Search
{
    /// <summary>
    /// A wizard for working with the SharePoint Server.
    /// </summary>
    [ConfigurationName("76689216-D921-4a7e-BC56-68A94D357C83")]
    [DisplayName("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources", "SearchWizardDisplayName", typeof(SearchWizard))]
    [Description("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources", "SearchWizardDescription", typeof(SearchWizard))]
    [Category("SourceCode.Workflow.Wizards.Properties.Resources", "ToolboxCategoryOffice", typeof(SearchWizard))]
    [System.Drawing.ToolboxBitmap(typeof(SearchWizard), "Resources.SharePoint_Search_Wizard.ico")]
    public class SearchWizard : SourceCode.Workflow.WizardFramework.Wizard
    {
        #region Fields

        /// <summary>
        /// Host stored by Execute and handed to the source, query and destination pages.
        /// </summary>
        private IWizardHostService _wizardHost;
        /// <summary>
        /// Event being created or edited, assigned by the initialize paths or GetK2Context; its
        /// EventItem is copied into _clientEventItem.
        /// </summary>
        private SearchEvent _clientEvent;

        /// <summary>
        /// The source page of the wizard.
        /// </summary>
        SourceCode.Workflow.Wizards.SharePoint.Search.Pages.SourcePage sourcePage;

        /// <summary>
        /// The query page of the wizard.
        /// </summary>
        SourceCode.Workflow.Wizards.SharePoint.Search.Pages.QueryPage queryPage;

        /// <summary>
        /// The destination page of the wizard.
        /// </summary>
        SourceCode.Workflow.Wizards.SharePoint.Search.Pages.DestinationPage destinationPage;

        /// <summary>
        /// The credentials that will be used to access data from K2 service
        /// </summary>
        CredentialCache _credentials;

        /// <summary>
        /// Holds the current process and activity for the private Initialize path; created by the
        /// constructor and disposed in Dispose.
        /// </summary>
        private SourceCode.Workflow.Wizards.SharePoint.Common.WizardData _wizardData;

        #endregion Fields

        #region Constants

        #region Resource Strings

        /// <summary>
        /// The name of the class that holds the resources used to display a property wizard
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources";

        #region resource names

        public const string SearchScopePrefix = "labelSearchScope";
        public const string BaseTypePrefix = "labelBaseType";
        public const string TemplateTypePrefix = "labelTemplateType";
        public const string OperatorPrefix = "labelOperator";
        public const string ColumnTypePrefix = "labelColumnType";
        public const string ProcessFieldTypePrefix = "labelProcessFieldType";

        #endregion resource names
        #endregion Resource Strings

        #endregion Constants

        #region Fields

        /// <summary>
        /// Activity resolved from the parent in the new-execution paths; the new SearchEvent is
        /// inserted into its Events.
        /// </summary>
        private Activity _activity;

        /// <summary>
        /// Static, so one value is shared by every SearchWizard instance.
        /// </summary>
        public static bool ActionSelectionChanged;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Definition must be set here because every initialize path searches
        /// Definition.PropertyWizardDefinitions and casts Definition to SearchWizardDefinition.
        /// </summary>
        public SearchWizard()
        {
            this.Definition = new SourceCode.Workflow.Design.SharePoint.Search.SearchWizardDefinition();
            _wizardData = new WizardData();
        }

        /// <summary>
        /// K2 Host
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _wizardHost; }
            set { _wizardHost = value; }
        }

        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// Definition passed to the welcome and action selection pages; each initialize path
        /// refreshes it through GetPropertyWizardDefintion.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition _propWizdefinition;
        public SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition PropWizDefinition
        {
            get { return _propWizdefinition; }
            set { _propWizdefinition = value; }
        }

        /// <summary>
        /// Item of _clientEvent, always assigned right after that field so both describe the same
        /// event.
        /// </summary>
        private SearchEventItem _clientEventItem;
        public SearchEventItem ClientEventItem
        {
            get { return _clientEventItem; }
        }

        #endregion Properties

        #region Private Methods
        /// <summary>
        /// With insertIndex -1 the parent itself is taken as the event; otherwise the event
        /// produced by GetK2Context is inserted into the current activity at insertIndex. A null
        /// parent leaves everything, including the pages, unset.
        /// </summary>
        private void Initialize(object parent, int insertIndex, bool AddBase)
        {
            // A new empty cache for this run, later given to the source and query pages.
            _credentials = new CredentialCache();
            if (parent != null)
            {
                GetK2Context(parent);

                this._propWizdefinition = this.GetPropertyWizardDefintion();

                if (insertIndex == -1)
                {
                    _clientEvent = parent as SearchEvent;
                }
                else
                {
                    // For example, insertIndex 2 makes the event the third entry in
                    // WizardData.CurrentActivity.Events.
                    this.WizardData.CurrentActivity.Events.Insert(insertIndex, _clientEvent);
                }
                _clientEventItem = _clientEvent.EventItem;
                InitilizeWizardPages();
            }
        }

        /// <summary>
        /// A brand new SearchEvent is inserted into the activity that owns e.Parent and linked to
        /// this wizard's Definition. The event name is then reduced to one literal part taken from
        /// the event's Name, and the pages are built last so they receive the new event and item.
        /// </summary>
        public override void InitializeForNewExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewExecution(e);
            _credentials = new CredentialCache();
            this._propWizdefinition = this.GetPropertyWizardDefintion();
            // WizardHelper resolves which activity the event belongs to from whatever e.Parent is.
            this._activity = WizardHelper.GetEventActivity(e.Parent);
            _clientEvent = new SearchEvent();
            _clientEventItem = _clientEvent.EventItem;
            // InsertIndex 0, for example, makes the new event the first one in the activity.
            this._activity.Events.Insert(e.InsertIndex, _clientEvent);
            // This link is what lets the next two lines reach EventName; the cast relies on the
            // SearchWizardDefinition set in the constructor.
            _clientEvent.WizardDefinition = this.Definition;
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));
            InitilizeWizardPages();
        }

        /// <summary>
        /// Same steps as InitializeForNewExecution except that no pages are built, so the page
        /// fields stay null.
        /// </summary>
        public override void InitializeForNewDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForNewDelayedExecution(e);
            _credentials = new CredentialCache();
            this._propWizdefinition = this.GetPropertyWizardDefintion();
            this._activity = WizardHelper.GetEventActivity(e.Parent);
            _clientEvent = new SearchEvent();
            _clientEventItem = _clientEvent.EventItem;
            this._activity.Events.Insert(e.InsertIndex, _clientEvent);

            _clientEvent.WizardDefinition = this.Definition;
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));
        }

        /// <summary>
        /// The event and item are replaced only when e.Parent is a SearchEvent. Otherwise they keep
        /// whatever an earlier initialization left, and the name reset below works on that event.
        /// </summary>
        public override void InitializeForDelayedExecution(WizardInitializeArgs e)
        {
            base.InitializeForDelayedExecution(e);
            _credentials = new CredentialCache();
            this._propWizdefinition = this.GetPropertyWizardDefintion();
            if (e.Parent is SourceCode.Workflow.Design.SharePoint.Search.SearchEvent)
            {
                this._clientEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.Search.SearchEvent;
                this._clientEventItem = this._clientEvent.EventItem;
            }
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));
            InitilizeWizardPages();
        }

        /// <summary>
        /// Runs the same steps as InitializeForDelayedExecution, for the re-execution entry point.
        /// </summary>
        public override void InitializeForReExecution(WizardInitializeArgs e)
        {
            base.InitializeForReExecution(e);
            _credentials = new CredentialCache();
            this._propWizdefinition = this.GetPropertyWizardDefintion();
            if (e.Parent is SourceCode.Workflow.Design.SharePoint.Search.SearchEvent)
            {
                this._clientEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.Search.SearchEvent;
                this._clientEventItem = this._clientEvent.EventItem;
            }
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Clear();
            (_clientEvent.WizardDefinition as SearchWizardDefinition).EventName.Parts.Add(new ValueTypePart(_clientEvent.Name));
            InitilizeWizardPages();
        }

        /// <summary>
        /// called when the wizard navigates to another page
        /// </summary>
        /// <param name="destinationPage">the Destination Page.</param>
        /// <param name="direction">The direction.</param>
        /// <returns></returns>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {
            // Passes straight through to the base navigation.
            return base.OnNavigateToPage(destinationPage, direction);
        }

        protected override bool OnNext(IWizardHostService host)
        {
            return base.OnNext(host);
        }

        /// <summary>
        /// Called when the Finish button on the wizard is clicked.
        /// </summary>
        /// <param name="host">The host service for this wizard.</param>      
        protected override bool OnFinish(IWizardHostService host)
        {
            // get an error page so we can go back to it
            WizardPage errPage = WizardHelper.GetErrorPage(Host, Pages);
            // Null means no page reports an error, so the wizard may close.
            if (errPage == null)
            {
                return true;
            }
            else
            {
                // Shows the failing page and returns false so the wizard stays open.
                OnNavigateToPage(errPage, Direction.Forward);
                return false;
            }
        }

        /// <summary>
        /// On executing this wizard.
        /// </summary>
        /// <param name="host">The host service.</param>
        public override void Execute(IWizardHostService host)
        {
            // Stored first so the page assignments below read the new host.
            WizardHost = host;

            // The null checks cover InitializeForNewDelayedExecution, which leaves the page fields
            // null.
            if (sourcePage != null)
                sourcePage.WizardHost = WizardHost;

            if (queryPage != null)
                queryPage.WizardHost = WizardHost;

            if (destinationPage != null)
                destinationPage.WizardHost = WizardHost;

            base.Execute(host);
        }



        /// <summary>
        /// WizardData is disposed only when managed disposal is requested, but every reference is
        /// cleared in both cases before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._wizardData != null)
                {
                    this._wizardData.Dispose();
                }
            }

            sourcePage = null;
            queryPage = null;
            destinationPage = null;
            _wizardHost = null;
            _clientEvent = null;
            _credentials = null;
            _propWizdefinition = null;
            _clientEventItem = null;
            _wizardData = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the first SearchPropertyWizardDefinition in the collection, or a new one that is
        /// not added to it. For example, with [other, search A, search B] the result is search A.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition GetPropertyWizardDefintion()
        {
            foreach (PropertyWizardDefinition propWizDefinition in Definition.PropertyWizardDefinitions)
            {
                if (propWizDefinition is SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition)
                {
                    return propWizDefinition as SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition;
                }
            }
            return new SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition();
        }

        /// <summary>
        /// Gets the k2 context from the parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        private void GetK2Context(Object parent)
        {
            // Default event, replaced only when the parent is itself a SearchEvent.
            _clientEvent = new SearchEvent();
            // A Process parent gets its activity from WizardHelper, an Activity parent supplies
            // its own Process, and a SearchEvent parent supplies both through its Activity. Any
            // other parent leaves WizardData unchanged.
            if (parent is SourceCode.Workflow.Authoring.Process)
            {
                WizardData.CurrentProcess = parent as SourceCode.Workflow.Authoring.Process;
                WizardData.CurrentActivity = WizardHelper.GetEventActivity(parent);
            }
            else if (parent is SourceCode.Workflow.Authoring.Activity)
            {
                WizardData.CurrentActivity = parent as SourceCode.Workflow.Authoring.Activity;
                WizardData.CurrentProcess = WizardData.CurrentActivity.Process;
            }
            else if (parent is SearchEvent)
            {
                _clientEvent = parent as SearchEvent;
                this.WizardData.CurrentActivity = this._clientEvent.Activity;
                this.WizardData.CurrentProcess = this.WizardData.CurrentActivity.Process;
            }
            // Whichever event was chosen is bound to this wizard's Definition.
            _clientEvent.WizardDefinition = this.Definition;
        }

        /// <summary>
        /// Initilizes the wizard pages.
        /// </summary>
        private void InitilizeWizardPages()
        {
            // The welcome, action selection and finish pages are locals. Only source, query and
            // destination are kept as fields, because Execute must reach them.
            var welcomePage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.WelcomePage(_clientEventItem, this.PropWizDefinition);
            var actionSelectionPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.ActionSelectionPage(_clientEventItem, _clientEvent, this.PropWizDefinition);
            // The source and query pages receive the same CredentialCache instance.
            sourcePage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.SourcePage(_clientEvent, _credentials);
            queryPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.QueryPage(_clientEventItem, _clientEvent, _credentials);
            destinationPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.DestinationPage(_clientEvent);
            var finishPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.FinishPage();

            // The order of these Add calls is the page order: welcome, action selection, source,
            // query, destination, finish.
            this.Pages.Add(welcomePage);
            this.Pages.Add(actionSelectionPage);
            this.Pages.Add(sourcePage);
            this.Pages.Add(queryPage);
            this.Pages.Add(destinationPage);
            this.Pages.Add(finishPage);
        }
        #endregion Private Methods
    }
}
