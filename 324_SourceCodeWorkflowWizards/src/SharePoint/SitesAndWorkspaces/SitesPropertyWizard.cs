/*
 * Provides the property wizard for editing an existing sites event. The constructor installs a
 * SitesPropertyWizardDefinition, and Initialize takes the event from the arguments' parent. It
 * then hands that event, the definition, a WizardData instance owned by this wizard and the wizard
 * itself to a SitesCommon helper, which builds the pages. When the wizard mode changes, the new
 * mode is copied into WizardData and the helper prepares the pages again. Finish succeeds only
 * when no page reports an error, and Dispose releases the resource manager, the wizard data and
 * the helper.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages;
using System;
using System.Net;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces
{
    #region SitesPropertyWizard

    public class SitesPropertyWizard : PropertyWizard
    {
        /// <summary>
        /// Resource base name that ResMngr passes to ResManager when it first creates it.
        /// </summary>
        public const string ResourceString = "SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources";
        public static bool ActionSelectionChanged;

        #region Private Properties

        private SummaryPage _summaryPage;
        SitesEvent _clientEvent;
        SitesCommon _sitesCommon;
        SitesEventItem _clientEventItem;
        ResManager _resMngr;
        CredentialCache _wizardCredentials;
        /// <summary>
        /// Created with the wizard and shared with SitesCommon, so the helper sees the mode written
        /// by the mode-change handler; Dispose disposes it and then drops the reference.
        /// </summary>
        private WizardData _wizardData = new WizardData();

        #endregion

        #region Properties

        public SitesPropertyWizardDefinition PropWizardDefinition
        {
            // Uses an "as" cast, so this is null if Definition has been replaced by another
            // definition type; the constructor sets the expected type.
            get { return Definition as SitesPropertyWizardDefinition; }
        }

        public SitesEventItem ClientEventItem
        {
            get { return _clientEventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                // Created lazily on first access; later reads return the same instance until
                // Dispose disposes it and clears the field.
                if (_resMngr == null) { _resMngr = new ResManager(ResourceString); }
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
                // Because the getter recreates the cache when the field is null, setting the
                // property to null makes the next read return a new, empty CredentialCache.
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

        public SitesPropertyWizard()
        {
            // Definition must be set here because Initialize reads it through PropWizardDefinition
            // when it builds the helper.
            Definition = new SitesPropertyWizardDefinition();
        }

        #endregion

        #region Initialize Property Wizard

        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            //get a handle on the event and initialize objects
            InitializeObjects(e);

            // InitializeObjects must run first, so that the event item and the event are filled in
            // before they are passed to the helper; the page setup is called with true, whereas
            // SitesWizard calls it with false.
            _sitesCommon = new SitesCommon(_clientEventItem, _clientEvent, PropWizardDefinition, _wizardData, this);
            _sitesCommon.InitializePages(true);

            // Register for wizard mode changed
            WizardModeChanged += SitesWizard_WizardModeChanged;
        }
        #endregion

        #region Execute

        public override void Execute(IWizardHostService host)
        {
            base.Execute(host);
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

                _summaryPage = null;
            }

            _resMngr = null;
            _clientEvent = null;
            _sitesCommon = null;
            _clientEventItem = null;
            _wizardCredentials = null;
            _wizardData = null;

            base.Dispose(disposing);
            // always the very last line in Dispose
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

        #region Private Methods

        private void InitializeObjects(WizardInitializeArgs e)
        {
            // The parent must be a SitesEvent; otherwise the cast yields null and reading
            // EventItem throws a NullReferenceException.
            _clientEventItem = (e.Parent as SitesEvent).EventItem;
            _clientEvent = e.Parent as SitesEvent;
        }

        private int GetActionSelected()
        {
            return -1;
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
    #endregion
}
