/*
 * Wizard page that edits where a SharePoint site event points (the site URL) and, optionally, a
 * process XML field, for the SitesEventItem held in DataObject. LoadData copies the item's values
 * into the text boxes, and SaveData writes them back when the page deactivates or passes
 * validation. OnActivate snapshots the URL and the design-time URL through CloneSiteURL, so
 * SaveData can set SiteUrlChanged on the property wizard definition only when one of them differs.
 * Validation depends on the action type: a create formats the URL before testing the site, while
 * an update or delete tests the site and rejects a top-level site. Credentials and WizardData come
 * from whichever of SitesWizard or SitesPropertyWizard hosts the page.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

using System.Net;
using System.Globalization;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Wizards;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.WizardFramework.Configuration;

using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.VisualDesigners.WorkflowObjects;
using SourceCode.SmartObjectsAPI;

using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Design.SharePoint.ProcessFields;
using SourceCode.Workflow.Common.SharePoint.Helper;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;

using SourceCode.Workflow.SharePoint.Common;

using SourceCode.Workflow.Design.SharePoint;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SPResources = SourceCode.Workflow.Wizards.SharePoint.Common.SPSharedResources;
using ModalWindow = SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow;
#endregion

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    /// <summary>
    /// Interaction logic for ConnectionSettingsPage.xaml
    /// </summary>
    public partial class ConnectionSettingsPage : WizardPage
    {
        #region Class Members
        // Required vars
        private SitesEventItem EventItem { get { return this.DataObject as SitesEventItem; } }
        /// <summary>
        /// Created on first use by ResMngr and disposed and cleared in Dispose.
        /// </summary>
        private ResManager _resMngr;
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");

                return _resMngr;
            }
        }
        /// <summary>
        /// Read fresh on each access, so it follows any change to the thread's UI culture.
        /// </summary>
        public CultureInfo CI{ get { return CultureInfo.CurrentUICulture; } }
        // Credentials Cache
        private CredentialCache CredCache
        {
            // Returns the credential cache of the hosting wizard when it is a SitesWizard or a
            // SitesPropertyWizard, and null for any other host; that value is passed straight into
            // the SharePoint validators and the connection test.
            get
            {
                if (this.Wizard is SitesWizard)
                    return (this.Wizard as SitesWizard).WizardCredentials;
                if (this.Wizard is SitesPropertyWizard)
                    return (this.Wizard as SitesPropertyWizard).WizardCredentials;
                return null;
            }
            // With a host of any other type the assignment is silently dropped.
            set
            {
                if (this.Wizard is SitesWizard)
                    (this.Wizard as SitesWizard).WizardCredentials = value;
                if (this.Wizard is SitesPropertyWizard)
                    (this.Wizard as SitesPropertyWizard).WizardCredentials = value;
            }
        }
        /// <summary>
        /// Same host dispatch as CredCache: null unless the page runs inside one of the two sites
        /// wizards.
        /// </summary>
        public SourceCode.Workflow.Wizards.SharePoint.Common.WizardData WizardData
        {
            get
            {
                if (this.Wizard is SitesWizard)
                    return (this.Wizard as SitesWizard).WizardData;
                if (this.Wizard is SitesPropertyWizard)
                    return (this.Wizard as SitesPropertyWizard).WizardData;
                return null;
            }
        }
        public IWizardHostService WizardHost { get { return this._IWizardHostService; } set { this._IWizardHostService = value; } }
        public IWizardHostService _IWizardHostService;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        /// <param name="obj"></param>
        /// <param name="clientEvent"></param>
        /// <param name="propWizDefinition"></param>
        public ConnectionSettingsPage(SitesEventItem obj,
            SitesEvent clientEvent, SitesPropertyWizardDefinition propWizDefinition)
            : base(obj)
        {
            // Help index for the create action; OnActivate replaces it for update and delete but
            // does not restore it for create.
            this.PageHelpIndex = "13003";

            // The client event supplies WizardDefinition, which holds the design-time site URL,
            // and the process used by CreateNewProcessField.
            this._clientEvent = clientEvent;
            InitializeComponent();
            this._propertyWizardDefinition = propWizDefinition;
        }

        private string _contentTypeId = string.Empty;
        private Guid _listId = System.Guid.Empty;

        /// <summary>
        /// Re-applies the enabled and required state each time the check box is clicked.
        /// </summary>
        private void chkProcessField_Click(object sender, RoutedEventArgs e)
        {
            this.SetupProcessFieldValues();
        }

        /// <summary>
        /// The process field text box never accepts typed text and holds a single field; the check
        /// box switches its label, text box and context button on or off together.
        /// </summary>
        private void SetupProcessFieldValues()
        {
            this.txtProcessField.AllowUserInput = false;
            this.txtProcessField.SingleField = true;

            if (this.chkProcessField.IsChecked.Value)
            {
                // Required only while enabled; OnValidate also checks IsEnabled before running its
                // empty-field test, so an unchecked box never blocks the page.
                this.txtProcessField.IsRequired = true;
                this.txbProcessField.IsEnabled = true;
                this.txtProcessField.IsEnabled = true;
                this.btnCtxProcessField.IsEnabled = true;
            }
            else
            {
                this.txtProcessField.IsRequired = false;
                this.txbProcessField.IsEnabled = false;
                this.txtProcessField.IsEnabled = false;
                this.btnCtxProcessField.IsEnabled = false;
            }
        }

        /// <summary>
        /// Return the Client Event Wizard Definition
        /// </summary>
        public SitesWizardDefinition WizardDefinition
        {
            // Null when the client event's definition is not a SitesWizardDefinition.
            get { return this._clientEvent.WizardDefinition as SitesWizardDefinition; }
        }

        /// <summary>
        /// Raises the Initialized event.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Raises the SetPluginContext event.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Resources are loaded before the text boxes are wired and filled, so labels are
            // localised when LoadData runs.
            base.OnSetPluginContext();

            this.InitializeResources();
            this.InitializeK2TextBoxControls();
            this.LoadData();
        }

        /// <summary>
        /// Raises the Activate event.
        /// </summary>
        protected override bool OnActivate()
        {
            // Reloads the controls from the item and then snapshots them, so the snapshot taken by
            // CloneSiteURL matches what the user starts editing from.
            this.LoadData();
            this.CloneSiteURL();

            if (EventItem.ActionType == ActionType.Create)
            {
                this.TitleBarContent = SitesResources.pageConnectionSettings_TitleBarContentCreate;
                this.InfoBarContent = SitesResources.pageConnectionSettings_InfoBarContentCreate;
            }
            else if (EventItem.ActionType == ActionType.Update)
            {
                // Update and delete use their own help index and title texts.
                this.PageHelpIndex = "13007";

                this.TitleBarContent = SitesResources.pageConnectionSettings_TitleBarContentUpdate;
                this.InfoBarContent = SitesResources.pageConnectionSettings_InfoBarContentUpdate;
            }
            else if (EventItem.ActionType == ActionType.Delete)
            {
                this.PageHelpIndex = "13008";

                this.TitleBarContent = SitesResources.pageConnectionSettings_TitleBarContentDelete;
                this.InfoBarContent = SitesResources.pageConnectionSettings_InfoBarContentDelete;
            }

            // Context services and browse buttons are wired again on every activation, not only
            // when the plugin context is set.
            this.InitializeK2TextBoxControls();
            this.InitializeDesignTimeValueLabel();
            return true;
        }

        /// <summary>
        /// Raises the Deactivate event.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.SaveData();
            return true;
        }

        /// <summary>
        /// Raises the ValidatePage event.
        /// </summary>
        protected override bool OnValidate()
        {
            // Only a create reformats the URL; on update and delete the URL comes from an existing
            // site.
            if (EventItem.ActionType == ActionType.Create)
            {
                string helpMessage;
                // GetFormattedUri returns the reformatted field and a help message; any non-empty
                // message means the URL was rejected, and that message is shown.
                txtSiteURL.K2Field = StandardValidation.GetFormattedUri(txtSiteURL, out helpMessage);
                if (helpMessage != string.Empty)
                {
                    this.ShowK2Error(txtSiteURL, helpMessage);
                    return false;
                }

                // Test the site
                if (this.IsValidSharePointSite(false) != ModalWindowButtonTypes.OK)
                {
                    // _errorMessage was filled by the validator inside IsValidSharePointSite.
                    this.ShowK2Error(this.txtSiteURL, _errorMessage);
                    return false;
                }
            }
            else
            {
                // An update passes isRequired as true to the design-time site check, while a
                // delete passes false.
                if (this.IsValidSharePointSite(EventItem.ActionType == ActionType.Update ? true : false) != ModalWindowButtonTypes.OK)
                {
                    this.ShowK2Error(this.txtSiteURL, _errorMessage);
                    return false;
                }

                // Update and delete both refuse a top-level site, each with its own message.
                if (this.IsTopLevelSite())
                {
                    if (EventItem.ActionType == ActionType.Update)
                    {
                        this.ShowK2Error(this.txtSiteURL, SitesResources.errorCannotUpdateTopLevel);
                    }
                    else
                    {
                        this.ShowK2Error(this.txtSiteURL, SitesResources.errorCannotDeleteTopLevel);
                    }

                    return false;
                }
            }

            // Validation may have rewritten DesignTimeSiteURL, so the label's visibility is
            // refreshed.
            this.InitializeDesignTimeValueLabel();

            // The empty check applies only while the process field is switched on;
            // K2TextboxIsEmpty shows the error itself.
            if (this.txtProcessField.IsEnabled)
                if (this.K2TextboxIsEmpty(this.txtProcessField, this.txbProcessField))
                return false;

            // Saving here also catches a DesignTimeSiteURL that IsValidSharePointSite changed,
            // since SaveData compares it against the snapshot.
            this.SaveData();
            return true;
        }

        private void SaveData()
        {
            // The flag is saved before the change check and is unaffected by it.
            EventItem.ProcessFieldEnabled = this.chkProcessField.IsChecked.Value;

            // Check if anything has actually changed - do not mark as changed if nothing changed and it will not force a query of the sharepoint site
            if (this._siteURL != null && this._designTimeURL != null)
            {
                // True when either the site URL or the design-time URL no longer matches the
                // snapshot from OnActivate. For example, editing only the design-time value
                // through its label leaves the URL matching, but the second test fails, so the
                // flag becomes true. When no snapshot exists, the flag is left as it was.
                _propertyWizardDefinition.SiteUrlChanged = !StandardValidation.IsMatchingK2Fields(this._siteURL, this.txtSiteURL.K2Field) ||
                    !StandardValidation.IsMatchingK2Fields(_designTimeURL, this.WizardDefinition.DesignTimeSiteURL);
            }

            // The URL and process field are written back on every save, whether or not they
            // changed.
            EventItem.SiteURL = txtSiteURL.K2Field;
            EventItem.ProcessXmlField = this.txtProcessField.K2Field;
        }

        #region Override Base Methods

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Remove Managed Resources
            if (disposing)
            {
                // Disposing the text boxes and clearing the fields lets later code check for null.
                if (this._resMngr != null)
                    this._resMngr.Dispose();

                if (this.txtSiteURL != null)
                {
                    this.txtSiteURL.Dispose();
                    this.txtSiteURL = null;
                }

                if (this.txtProcessField != null)
                {
                    // The handler is detached before disposal so the text box holds no reference
                    // back to this page.
                    this.txtProcessField.AddingFieldPart -= new AddingPartHandler(this.txtProcessField_AddingFieldPart);
                    this.txtProcessField.Dispose();
                    this.txtProcessField = null;
                }
            }

            // Nullify Members
            this._resMngr = null;
            // Snapshot and wizard references are cleared whether or not disposing is true.
            this._clientEvent = null;
            this._propertyWizardDefinition = null;
            this._clientEvent = null;
            _siteURL = null;
            _designTimeURL = null;

            // Implement IDisposable
            base.Dispose(disposing);
        }
        #endregion

        #region Load/Initialize Controls and Fields

        /// <summary>
        /// Populates the Controls with values from the Data Object
        /// </summary>	
        internal void LoadData()
        {
            // Wait cursor for the load; the finally block restores it on every path.
            this.Wizard.Host.ChangeMouseCursorToWaiting();

            try
            {
                // URL
                this.txtSiteURL.K2Field = this.EventItem.SiteURL;

                // Process Xml Field support
                this.chkProcessField.IsChecked = this.EventItem.ProcessFieldEnabled;
                // The process field is loaded even when the flag is off; SetupProcessFieldValues
                // then only disables it.
                this.txtProcessField.K2Field = this.EventItem.ProcessXmlField;
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException, for example from a missing event item, is treated as
                // fatal: a message is shown and the wizard host is closed.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction),
                    ModalWindowButtonTypes.OK);

                this.Wizard.Host.Close(false);
            }
            catch
            {
                // Any other exception only shows a message and leaves the page open with whatever
                // was loaded.
                ModalWindow.ShowMessage(this.Wizard.Host.WindowHandle, SitesResources.errorWindowTitle,
                    SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction),
                    ModalWindowButtonTypes.OK);
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }

            // These run after the try block, so control states are refreshed even after a failed
            // load.
            this.SetupProcessFieldValues();
            this.InitializeDesignTimeValueLabel();
        }

        /// <summary>
        /// Initialize Resources
        /// </summary>
        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Initializes K2 Text Boxes
        /// </summary>
        private void InitializeK2TextBoxControls()
        {
            // Links each text box to its context browser button so the button opens that box's
            // context browser.
            this.txtSiteURL.ContextBrowserButton = this.btnCtxSiteURL;
            this.txtProcessField.ContextBrowserButton = this.btnCtxProcessField;

            // add the context service for the site url
            Shared.AddContextService(this.txtSiteURL, this.Wizard, typeof(SharePointURL));
            // The site URL box gets a context service built for the SharePointURL type.
            Shared.SetK2TextboxProperties(this.txtSiteURL, true);

            // add the context service for the process field
            Shared.AddContextService(this.txtProcessField, this.Wizard);
            // The process field box only accepts data and XML field parts.
            Shared.SetK2TextboxProperties(this.txtProcessField, true, FieldFilters.DataAndXMLFieldParts);
        }

        /// <summary>
        /// The design-time label is shown and enabled only when the definition's design-time URL
        /// has at least one part; Hidden keeps its layout space.
        /// </summary>
        private void InitializeDesignTimeValueLabel()
        {
            if (this.WizardDefinition.DesignTimeSiteURL.Parts.Count > 0)
            {
                txbDesignTimeValues.IsEnabled = true;
                txbDesignTimeValues.Visibility = Visibility.Visible;
            }
            else
            {
                txbDesignTimeValues.IsEnabled = false;
                txbDesignTimeValues.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Makes sure the process has an XML field named by the value's design-time text, creating
        /// a Loopback one if none exists. It then puts a single XmlFieldPart for that field into
        /// the process field text box.
        /// </summary>
        private void CreateNewProcessField(K2Field value)
        {
            #region Create XML Field if does not exist

            if (!_clientEvent.Activity.Process.XmlFields.Contains(value.DesignTimeValue))
                DefaultField.CreateXMLField(_clientEvent.Activity.Process, value.DesignTimeValue, SourceCode.Workflow.Common.SharePoint.ProcessFields.ItemTypes.Loopback);
            #endregion

            // create and fill a designtime k2 with a xml field and fill it
            K2Field field = new K2Field();
            field.Parts.Add(new XmlFieldPart(_clientEvent.Activity.Process.XmlFields[value.DesignTimeValue], ""));
            this.txtProcessField.K2Field = field;

            // Forces the text box to re-measure so the new part shows at once.
            this.txtProcessField.UpdateLayout();
        }

        private void CloneSiteURL()
        {
            // Records the values SaveData compares against to decide SiteUrlChanged.
            _siteURL = this.txtSiteURL.K2Field;
            _designTimeURL = this.WizardDefinition.DesignTimeSiteURL;
        }
        #endregion

        #region Events

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the URL box when the page loads.
            this.txtSiteURL.Focus();
        }

        /// <summary>
        /// Clicking the label lets the validator edit the design-time site against the current URL
        /// and stores the result in the definition, where the next save sees it as a change.
        /// </summary>
        private void txbDesignTimeValues_MouseUp(object sender, MouseButtonEventArgs e)
        {
            K2Field designTimeValue = WizardDefinition.DesignTimeSiteURL;
            using (SharePointValidation validator = new SharePointValidation(WizardHost, EventItem, CredCache))
            {
                validator.EditSharePointSite(txtSiteURL, ref designTimeValue);
            }
            WizardDefinition.DesignTimeSiteURL = designTimeValue;
        }

        /// <summary>
        /// Tests the URL's design-time value with the wizard's credential cache.
        /// </summary>
        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            // Test the Web Site
            WizardHelper.TestConnection(this.Wizard, this.txtSiteURL.DesignTimeValue, this.CredCache);
        }

        /// <summary>
        /// The process field's parts go through the same site-URL part check as the URL box; the
        /// handler returns the validator's verdict.
        /// </summary>
        private bool txtProcessField_AddingFieldPart(object sender, K2FieldPart part)
        {
            using (SharePointValidation validator = new SharePointValidation())
            {
                return validator.IsValidSiteURLFieldPart(part);
            }
        }

        private bool txtSiteURL_AddingFieldPart(object sender, K2FieldPart part)
        {
            using (SharePointValidation validator = new SharePointValidation())
            {
                return validator.IsValidSiteURLFieldPart(part);
            }
        }
        #endregion

        #region Boolean

        /// <summary>
        /// Set by IsValidSharePointSite and shown by OnValidate when the site check fails.
        /// </summary>
        private string _errorMessage = string.Empty;
        private string _exceptionMessage = string.Empty;
        private bool _canConnectToService = false;
        private SitesEvent _clientEvent = null; //Contains the Property Wizard Definition
        private SitesPropertyWizardDefinition _propertyWizardDefinition = null;
        private K2Field _siteURL = null;
        private K2Field _designTimeURL = null;

        /// <summary>
        /// Tests the site at the URL's design-time value. Only an exception causes a retry, after
        /// asking for credentials. It loops while that prompt returns OK, and returns false once
        /// the prompt is cancelled. A false from IsValid is returned at once, with no retry.
        /// </summary>
        private bool IsValidSiteUrl()
        {
            // Creating the SharePoint Sites Object with the corresponding data passed (URL)
            SourceCode.Workflow.SharePoint.Common.Sites sites = new SourceCode.Workflow.SharePoint.Common.Sites(this.txtSiteURL.DesignTimeValue);

            using (sites)
            {
                // Initializing Dialog Result
                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.Cancel;

                // Keep trying is connection was not valid
                do
                {
                    dialogResult = System.Windows.Forms.DialogResult.Cancel;

                    // Testing SharePoint Site Connection
                    try
                    {
                        return sites.IsValid(this.CredCache, false);
                    }
                    catch (Exception exc)
                    {
                        // Setting Dialog Result
                        dialogResult = EventAssist.GetCorrectCredentials(sites.SiteURL, this.CredCache, exc.Message, false);
                    }
                }
                while (dialogResult == System.Windows.Forms.DialogResult.OK);
            }

            return false;
        }

        /// <summary>
        /// Asks the validator to evaluate the design-time site for the URL box. The design-time URL
        /// is passed by reference and written back to the definition whatever the result, and the
        /// validator's error message is kept for OnValidate.
        /// </summary>
        private ModalWindowButtonTypes IsValidSharePointSite(bool isRequired)
        {
            // Use the process to find the sharepoint site
            K2Field designTimeValue = this.WizardDefinition.DesignTimeSiteURL;
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.OK;

            using (SharePointValidation validator = new SharePointValidation(WizardHost, EventItem, CredCache))
            {
                returnValue = validator.EvaluateDesignTimeSharePointSite(this.txtSiteURL, ref designTimeValue, isRequired);
                _errorMessage = validator.ErrorMessage;
            }

            WizardDefinition.DesignTimeSiteURL = designTimeValue;
            return returnValue;
        }

        /// <summary>
        /// Needs only the credential cache; the result comes from the validator's reading of the
        /// URL box.
        /// </summary>
        private bool IsTopLevelSite()
        {
            using (SharePointValidation validator = new SharePointValidation(this.CredCache))
            {
                return validator.IsTopLevelSite(this.txtSiteURL);
            }
        }

        /// <summary>
        /// Returns true when the text box is empty and, in that case, shows an error with the
        /// label's text substituted for {0}, so a label reading "Process Field" names that field in
        /// the message.
        /// </summary>
        private bool K2TextboxIsEmpty(K2TextBox k2Textbox, TextBlock textBlock)
        {
            bool returnValue = false;

            returnValue = SourceCode.Workflow.Wizards.Validation.StandardValidation.IsEmpty(k2Textbox);

            if (returnValue)
                this.ShowK2Error(k2Textbox, SPSharedResources.errorEmptyField.Replace("{0}", textBlock.Text));

            return returnValue;
        }
        #endregion
    }
}
