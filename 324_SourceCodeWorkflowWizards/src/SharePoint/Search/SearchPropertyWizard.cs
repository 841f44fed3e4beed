using System.Linq;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Search;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Search.Pages;
using System.Net;
using SourceCode.Workflow.Wizards.SharePoint.Search;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Wizards.SharePoint.Search
{
    [ConfigurationName("3FD58768-0D9B-4867-8F23-10AC13D5788D"), DisplayName("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources", "SearchPropertyWizardDisplayName", typeof(SearchPropertyWizard)), Description("SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources", "SearchPropertyWizardDescription", typeof(SearchPropertyWizard))]
    public class SearchPropertyWizard : PropertyWizard
    {
        #region Constants

        #region Resource Strings

        /// <summary>
        /// The name of the class that holds the resources used to display a property wizard
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.Search.Common.Resources.Resources";

        #endregion Resource Strings

        #endregion Constants

        #region Fields
        /// <summary>
        /// boolean flag to check if the Definition changed or not
        /// </summary>
        public static bool ActionSelectionChanged = false;

        private SourceCode.Workflow.Wizards.SharePoint.Search.Pages.WelcomePage _welcomePage;
        private SourceCode.Workflow.Wizards.SharePoint.Search.Pages.ActionSelectionPage _actionSelectionPage;
        private SourceCode.Workflow.Wizards.SharePoint.Search.Pages.SourcePage _sourcePage;
        private SourceCode.Workflow.Wizards.SharePoint.Search.Pages.QueryPage _queryPage;
        private SourceCode.Workflow.Wizards.SharePoint.Search.Pages.DestinationPage _destinationPage;
        private SearchEvent _clientEvent;
        private SearchPropertyWizardDefinition _propWizardDefinition;
        private SearchEventItem _clientEventItem;
        private ResManager _resMngr;
        private CredentialCache _wizardCredentials;
        #endregion Fields     

        #region Properties
        /// <summary>
        /// Gets the property wizard definition.
        /// </summary>
        /// <value>The property wizard definition.</value>
        public SearchPropertyWizardDefinition PropWizardDefinition
        {
            get { return _propWizardDefinition; }
        }
        /// <summary>
        /// Gets the client event item defintion.
        /// </summary>
        /// <value>The client event item.</value>
        public SearchEventItem ClientEventItem
        {
            get { return _clientEventItem; }
        }

        /// <summary>
        /// Gets the Resource Manager 
        /// </summary>
        /// <value>The Resource Manager.</value>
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
        /// <summary>
        /// Gets the Current UI Culture Info from CurrentUICulture
        /// </summary>
        /// <value>The Current UI Culture Info.</value>
        public System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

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
            set
            {
                _wizardCredentials = value;
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPropertyWizard"/> class.
        /// </summary>
        public SearchPropertyWizard()
        {
            this.Definition = new SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition();
            _propWizardDefinition = this.Definition as SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition;
        }
        #endregion Constructors

        #region Protected Methods
        protected override void OnActivated()
        {
            base.OnActivated();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            this.InitializeObjects(e);

            this.InitilizeWizardPages();

            // The welcome and action-selection pages are still added, but editing an existing step
            // starts directly on the source page.
            this.StartupPage = this._sourcePage;
        }

        /// <summary>
        /// On executing this wizard.
        /// </summary>
        /// <param name="host">The host service.</param>
        public override void Execute(IWizardHostService host)
        {
            // Pages need the host before execution starts; they are created in Initialize, so
            // Execute must follow Initialize or these assignments fail on null pages.
            this._sourcePage.WizardHost = host;
            this._queryPage.WizardHost = host;
            this._destinationPage.WizardHost = host;

            base.Execute(host);
        }

        /// <summary>
        /// Called when the Next button on the wizard is clicked.
        /// </summary>
        /// <param name="destinationPage">the Destination Page.</param>
        /// <param name="direction">The direction.</param>
        protected override bool OnNavigateToPage(WizardPage destinationPage, Direction direction)
        {



            WizardPage currentPage = destinationPage;
         
            return base.OnNavigateToPage(currentPage, direction);
        }

        /// <summary>
        /// Called when the Finish button on the wizard is clicked.
        /// </summary>
        /// <param name="host">The host service for this wizard.</param>      
        protected override bool OnFinish(IWizardHostService host)
        {
            // get an error page so we can go back to it
            WizardPage errPage = WizardHelper.GetErrorPage(this.Host, this.Pages);
            if (errPage == null)
            {
                return true;
            }
            else
            {
                // When any page reports an error, the wizard moves to the first such page and
                // returns false so Finish does not close the wizard.
                this.OnNavigateToPage(errPage, Direction.Forward);
                return false;
            }
        }
        #endregion Protected Methods

        #region Dispose
        /// <summary>
        /// Allows to do run disposal tasks associated with this instance.
        /// </summary>
        /// <param name="disposing"><c>True</c> to dispose managed resources too, <c>False</c> to only dispose unmanaged ones.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (_resMngr != null)
                    _resMngr.Dispose();
            }

            // Dispose unmanaged resources.
            _welcomePage = null;
            _actionSelectionPage = null;
            _queryPage = null;
            _sourcePage = null;
            _destinationPage = null;
            _clientEvent = null;
            _propWizardDefinition = null;
            _clientEventItem = null;
            _resMngr = null;
            _wizardCredentials = null;

            base.Dispose(disposing);
        }
        #endregion Dispose

        #region Private Methods
        /// <summary>
        /// Initilizes the wizard pages.
        /// </summary>
        private void InitilizeWizardPages()
        {
            // The source and query pages share one credential cache, so credentials entered on one
            // page are reused when the other contacts the server.
            _welcomePage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.WelcomePage(_clientEventItem, this.PropWizardDefinition);
            _actionSelectionPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.ActionSelectionPage(_clientEventItem, _clientEvent, this.PropWizardDefinition);
            _sourcePage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.SourcePage(_clientEvent, WizardCredentials);
            _queryPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.QueryPage(_clientEventItem, _clientEvent, WizardCredentials);
            _destinationPage = new SourceCode.Workflow.Wizards.SharePoint.Search.Pages.DestinationPage(_clientEvent);

            // Pages are added in the order they are shown: welcome, action selection, source,
            // query, destination.
            this.Pages.Add(_welcomePage);
            this.Pages.Add(_actionSelectionPage);
            this.Pages.Add(_sourcePage);
            this.Pages.Add(_queryPage);
            this.Pages.Add(_destinationPage);
        }

        /// <summary>
        /// Initializes the objects.
        /// </summary>
        private void InitializeObjects(WizardInitializeArgs e)
        {
            _propWizardDefinition = this.Definition as SourceCode.Workflow.Design.SharePoint.Search.SearchPropertyWizardDefinition;
            // The parent must be a SearchEvent; any other parent makes the cast null and this line
            // throws.
            _clientEventItem = (e.Parent as SearchEvent).EventItem;
            _clientEvent = e.Parent as SourceCode.Workflow.Design.SharePoint.Search.SearchEvent;
        }

        private int GetActionSelected()
        {
            return -1;
        }
        #endregion Private Methods
    }
}
