using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Events;
using SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces;
using SourceCode.Workflow.Common.SharePoint.SitesWorkspaces;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.SharePoint.WebServices.Client;
using System.Collections.Generic;

using System.Net;
using System.Globalization;
using SourceCode.Framework;
using SM = SourceCode.SmartObjects.Management;
using CB = SourceCode.Framework.PersistableObjectCollectionBase<SourceCode.Workflow.Authoring.K2Field, SourceCode.Workflow.Authoring.K2FieldPart>;
using WF = SourceCode.Workflow.Wizards.SharePoint.Browser;

namespace SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.Pages
{
    /// <summary>
    /// Interaction logic for SiteSettingsPage.xaml
    /// </summary>
    public partial class SiteSettingsPage : WizardPage
    {
        /// <summary>
        /// This object contains the specific wizard information
        /// </summary>
        private SitesEventItem EventItem
        {
            get
            {
                // Yields null when the page's data object is not a SitesEventItem, and every
                // member that reads EventItem then throws a NullReferenceException.
                return DataObject as SitesEventItem;
            }
        }

        /// <summary>
        /// This object represents one activity pane inside the taskpane editor
        /// </summary>
        private SitesPropertyWizardDefinition _propertyWizardDefinition;
        public SitesPropertyWizardDefinition PropertyWizardDefinition
        {
            get { return _propertyWizardDefinition; }
        }

        private SourceCode.Workflow.WizardFramework.Localization.ResManager _resMngr;
        /// <summary>
        /// This object is used to localize the control according to the language settings
        /// </summary>
        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.SitesAndWorkspaces.SitesResources");
                }
                return _resMngr;
            }
        }

        /// <summary>
        /// Retrieves the Culture info
        /// </summary>
        public CultureInfo CI
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        public IWizardHostService _IWizardHostService;
        /// <summary>
        /// This object is a reference to the sites event
        /// </summary>
        private SitesEvent _clientEvent;

        /// <summary>
        /// The dialog used to browse the web templates of the site
        /// </summary>
        private WF.DialogWindow _browserDialog;

        /// <summary>
        /// This object is a reference to the Wizard Definition
        /// </summary>
        public SitesWizardDefinition WizardDefinition
        {
            // Reads _clientEvent, which Dispose sets to null, so this throws if used after the
            // page is disposed.
            get { return _clientEvent.WizardDefinition as SitesWizardDefinition; }
        }

        /// <summary>
        /// This object is a reference to the credentials cache to connect to SharePoint site
        /// </summary>
        private CredentialCache CredCache
        {
            get
            {
                // Credentials live on whichever hosting wizard type owns the page; for any other
                // wizard type the getter returns null and the setter does nothing.
                if (this.Wizard is SitesWizard)
                {
                    return (this.Wizard as SitesWizard).WizardCredentials;
                }
                else if (this.Wizard is SitesPropertyWizard)
                {
                    return (this.Wizard as SitesPropertyWizard).WizardCredentials;
                }
                return null;
            }
            set
            {
                if (this.Wizard is SitesWizard)
                {
                    (this.Wizard as SitesWizard).WizardCredentials = value;
                }
                else if (this.Wizard is SitesPropertyWizard)
                {
                    (this.Wizard as SitesPropertyWizard).WizardCredentials = value;
                }
            }
        }

        /// <summary>
        /// The wizard host service of this page
        /// </summary>
        public IWizardHostService WizardHost
        {
            get { return _IWizardHostService; }
            set { _IWizardHostService = value; }
        }

        /// <summary>
        /// Retrieves the wizard data of the hosting wizard
        /// </summary>
        public WizardData WizardData
        {
            get
            {
                if (this.Wizard is SitesWizard)
                {
                    return (this.Wizard as SitesWizard).WizardData;
                }
                else if (this.Wizard is SitesPropertyWizard)
                {
                    return (this.Wizard as SitesPropertyWizard).WizardData;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates the page for the given sites event item, property wizard definition and sites event.
        /// </summary>
        /// <param name="sitesEventItem"></param>
        /// <param name="propWizDefinition"></param>
        /// <param name="clientEvent"></param>
        public SiteSettingsPage(SitesEventItem sitesEventItem, SitesPropertyWizardDefinition propWizDefinition, SitesEvent clientEvent)
            : base(sitesEventItem)
        {
            // The help index and the stored definition are set before InitializeComponent, so they
            // are in place before the XAML controls exist.
            this.PageHelpIndex = "13004";
            _propertyWizardDefinition = propWizDefinition;
            InitializeComponent();
            // Stored after InitializeComponent; WizardDefinition cannot be read until this
            // assignment has run.
            _clientEvent = clientEvent;
        }

        private string _currentServerRelativeURL = "";

        #region Events
        public void txtWebtemplate_Drop(object obj, DragEventArgs args)
        {
            // Clearing the display name on a drop means SaveData rebuilds it from the dropped
            // WebTemplate parts, because it only copies when WebTemplateName is empty.
            EventItem.WebTemplateName.Parts.Clear();

        }
        /// <summary>
        /// This page is the first page so this event is not necessary
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// This page is the first page and is the first page loaded.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            // Order matters: labels and the read-only template box come first, then text box
            // wiring, then LoadData binds fields, and SetRequiredFields runs last so its enabling
            // overrides the earlier setup.
            base.OnSetPluginContext();
            InitializeResources();
            InitializeK2TextBoxControls();
            LoadData();
            SetRequiredFields();
        }

        /// <summary>
        /// This event is raised when the user is activating this wizard page
        /// </summary>
        /// <returns></returns>
        protected override bool OnActivate()
        {
            //The page was revisited
            //Load data
            LoadData();
            SetRequiredFields();
            // InitializeK2TextBoxControls runs again after SetRequiredFields here, so for a clone
            // it disables the template box a second time.
            InitializeK2TextBoxControls();
            return true;
        }

        /// <summary>
        /// This event is raised when the user is deactivating this wizard page
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            //The page is left, save the value
            SaveData();
            return true;
        }

        /// <summary>
        /// This event is raised for the Finish-button is clicked
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            // Errors left from an earlier Finish attempt are cleared first, so only the current
            // problems are shown.
            HideK2Error(txtTitle);
            HideK2Error(txtDescription);
            HideK2Error(txtURLname);
            HideK2Error(txtWebTemplate);

            bool isError = false;
            #region Required fields validation
            
            if (txtTitle.IsRequired)
            {
                // Validation stops at the first failing group; a missing title is reported before
                // any check of the address name.
                isError = K2TextboxIsEmpty(txtTitle, txbTitle);
            }
            
            if (isError)
                return false;


            if (txtURLname.IsRequired)
            {
                isError = K2TextboxIsEmpty(txtURLname, txbURLname);
                if (!isError)
                {
                    K2Field designTimeSharePointSite = null;
                    // The site lookup resolves the "*" option to the design-time value, so the
                    // combined URL is checked against a real address.
                    using (SharePointValidation validation = new SharePointValidation(CredCache))
                    {
                        //retrieve the design time value of the site, so when the * option is choosen the correct value is returned
                        designTimeSharePointSite = validation.GetSharePointSite(EventItem.SiteURL, WizardDefinition.DesignTimeSiteURL);
                    }

                    if (!IsValidSharePointSiteExpression(IncludeTrailingBackslash(designTimeSharePointSite.DesignTimeValue) + txtURLname.DesignTimeValue))
                    {
                        ShowK2Error(txtURLname, SPSharedResources.errorInvalidURL);
                        isError = true;
                    }
                    else if (txtURLname.DesignTimeValue.IndexOf("/") != -1)
                    {
                        ShowK2Error(txtURLname, SitesResources.errorIllegalSlashInURL);
                        isError = true;
                    }
                }
            }

            if (isError)
                return false;

            
            #region required Field Validation of Web Template control
            // A web template is only required when creating a site; cloning takes its template
            // from the source site.
            if (EventItem.ActionType == ActionType.CreateSite)
            {
                if (txtWebTemplate.K2Field.Parts.Count != 0)
                {
                    if (txtWebTemplate.K2Field.Parts[0] != null && txtWebTemplate.K2Field.Parts[0].GetType() == typeof(XmlFieldPart))
                    {
                        // An XML part whose XPath has at most one character, such as "/" or an
                        // empty path, is treated as having no node chosen.
                        if ((txtWebTemplate.K2Field.Parts[0] as XmlFieldPart).XPath.Length <= 1)
                        {
                            ShowK2Error(txtWebTemplate, SPSharedResources.errorInvalidXML);
                            isError = true;
                        }
                    }
                }
                else
                {
                    ShowK2Error(txtWebTemplate, SitesResources.errorEmptyFieldValue);
                    isError = true;
                }
            }
            #endregion
            
            #endregion

            if (isError)
                return false;

            if (isError)
                return false;

            //Save the data
            SaveData();

            // Values are saved only after every check passes, so a failed Finish leaves the event
            // item as it was.
            return true;
        }



        /// <summary>
        /// Disposes all resources that have been initialised
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (_browserDialog != null)
                {
                    _browserDialog.Dispose();
                    // Set to null so that disposing the page twice does not dispose the dialog
                    // again.
                    _browserDialog = null;
                }

                if (txtTitle != null)
                {
                    txtTitle.Dispose();
                    txtTitle = null;
                }
                if (txtDescription != null)
                {
                    txtDescription.Dispose();
                    txtDescription = null;
                }

                if (txtURLname != null)
                {
                    txtURLname.Dispose();
                    txtURLname = null;
                }
                if (txtWebTemplate != null)
                {
                    txtWebTemplate.Dispose();
                    txtWebTemplate = null;
                }
            }
            // These references are cleared even when disposing is false, so nothing still points
            // back to the event or the host.
            _resMngr = null;
            _propertyWizardDefinition = null;
            _IWizardHostService = null;
            _clientEvent = null;

            base.Dispose(disposing);
        }


        #endregion


        #region Private methods and properties

        /// <summary>
        /// This method will load the values from the workflow to the wizard
        /// </summary>
        internal void LoadData()
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                fldPtExistingSiteURL.SetValue(FieldPartRenderer.K2FieldProperty, EventItem.SiteURL);

                //Extract subsite of the server relative URL and copy it to the New site server relative URL
                if (EventItem.ActionType == ActionType.CloneSite && _propertyWizardDefinition.SiteUrlChanged)
                {
                    EventItem.NewServerRelativeURL.Parts.Clear();
                    using (SharePointValidation validation = new SharePointValidation(CredCache))
                    {
                        EventItem.NewServerRelativeURL.Parts.Add(
                            new ValueTypePart(
                                    ExtractSubsite(
                                        validation.GetSharePointSite(
                                            EventItem.SiteURL,
                                            WizardDefinition.DesignTimeSiteURL
                                        ).DesignTimeValue
                                    )
                                )
                            );
                    }
                }
                txtTitle.K2Field = EventItem.Title;
                txtDescription.K2Field = EventItem.Description;
                txtURLname.K2Field = EventItem.NewServerRelativeURL;
                txtWebTemplate.K2Field = EventItem.WebTemplate;

            }
            catch (NullReferenceException)
            {
                // A null reference means required data is missing, so the wizard is closed without
                // saving; other errors only show a message and leave the page open.
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorSeriousErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction), ModalWindowButtonTypes.Ok);
                Wizard.Host.Close(false);
            }
            catch
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, SitesResources.errorWindowTitle, SitesResources.errorUnknownErrorLoadingData.Replace("{0}", SitesResources.errorLoadAction), ModalWindowButtonTypes.Ok);
            }
            finally
            {
                // Runs on every path so the wait cursor is always restored.
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// This method will save the data to the workflow
        /// </summary>
        private void SaveData()
        {
            Wizard.Host.ChangeMouseCursorToWaiting();
            EventItem.Title = txtTitle.K2Field;
            EventItem.Description = txtDescription.K2Field;
            EventItem.NewServerRelativeURL = txtURLname.K2Field;
            EventItem.WebTemplate = txtWebTemplate.K2Field;

            // To ensure that the WebTemplateName gets filled, otherwise it collides with the serialization of the customer
            if (this.EventItem.WebTemplateName.Parts.Count == 0)
            {
                //conversion from id to value
                for (int i = 0; i < this.EventItem.WebTemplate.Parts.Count; i++)
                {
                    // Parts are cloned so that the name field and the template field do not share
                    // part instances.
                    this.EventItem.WebTemplateName.Parts.Add(this.EventItem.WebTemplate.Parts[i].Clone<K2FieldPart>());
                }
            }

            try
            {

            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// This method will (de)initialize all controls inside this wizard page
        /// </summary>
        private void InitializeResources()
        {
            //Initialize labels
            ResMngr.InitializeResources(this);
            txtWebTemplate.AllowUserInput = false;
        }

        /// <summary>
        /// This method will determine whether specific fields are required by the options set
        /// </summary>
        private void SetRequiredFields()
        {
            // Cloning copies an existing site, so the title and template become optional and the
            // template controls are disabled.
            bool isNotCloneAction = true;
            if (EventItem.ActionType == ActionType.CloneSite)
            {
                isNotCloneAction = false;
            }

            txtTitle.IsRequired = isNotCloneAction;
            // The address name is required for both create and clone.
            txtURLname.IsRequired = true;
            txtWebTemplate.IsRequired = isNotCloneAction;
            txtWebTemplate.AllowDrop = isNotCloneAction;
            txtWebTemplate.IsEnabled = isNotCloneAction;
            btnWebTemplates.IsEnabled = isNotCloneAction;
            btnCtxWebTemlate.IsEnabled = isNotCloneAction;
        }

        /// <summary>
        /// This method will initialize all properties of the K2 Textbox controls
        /// </summary>
        private void InitializeK2TextBoxControls()
        {
            #region Title

            txtTitle.ContextBrowserButton = btnCtxTitle;
            Common.Shared.AddContextService(txtTitle, Wizard);
            Common.Shared.SetK2TextboxProperties(txtTitle, true, true, true);

            #endregion

            #region Description

            txtDescription.ContextBrowserButton = btnCtxDescription;
            Common.Shared.AddContextService(txtDescription, Wizard);
            Common.Shared.SetK2TextboxProperties(txtDescription, false, true, true);

            #endregion

            #region URLName
            txtURLname.ContextBrowserButton = btnCtxURLname;
            Common.Shared.AddContextService(txtURLname, Wizard);
            Common.Shared.SetK2TextboxProperties(txtURLname, true, true, true);

            #endregion
            #region Web Template

            txtWebTemplate.ContextBrowserButton = btnCtxWebTemlate;
            Common.Shared.AddContextService(txtWebTemplate, Wizard);
            Common.Shared.SetK2TextboxProperties(txtWebTemplate, true);
            if (EventItem.ActionType == ActionType.CloneSite)
            {
                txtWebTemplate.IsEnabled = false;
            }
            #endregion


        }

        /// <summary>
        /// Extract the SiteURL by splitting it with a / 
        /// if the last charachter is a / then is cuts it off first
        /// </summary>
        /// <param name="fullUrl"></param>
        /// <returns></returns>
        private string ExtractParentSite(string fullUrl)
        {
            // A trailing slash is dropped first, so "a/b/" and "a/b" both give "a"; a URL with no
            // slash left after that makes Substring throw.
            int currentPos = fullUrl.LastIndexOf('/');
            if (currentPos == (fullUrl.Length - 1))
            {
                fullUrl = fullUrl.Remove(fullUrl.Length - 1);
            }

            return fullUrl.Substring(0, fullUrl.LastIndexOf('/'));
        }

        /// <summary>
        /// Extracts the subsite from the fullurl. Does not include the Parent URL
        /// </summary>
        /// <param name="fullUrl"></param>
        /// <returns></returns>
        private string ExtractSubsite(string fullUrl)
        {
            int currentPos = fullUrl.LastIndexOf('/');
            if (currentPos == -1)
            {
                //bizzar behaviour, the URL was empty, nothing to extract.
                return string.Empty;
            }

            // Returns the text after the last slash, e.g. "a/b/c" gives "c"; a URL ending in "/"
            // gives an empty string.
            return fullUrl.Substring(currentPos + 1, fullUrl.Length - (currentPos + 1));
        }

        /// <summary>
        /// This method will check whether a last backslash is available and if not will add a backslash to the end of the string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string IncludeTrailingBackslash(string str)
        {
            if (!str.EndsWith("/"))
            {
                return str + "/";
            }
            return str;
        }

        #endregion


        #region Events

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Focus();
            // Set again on load because the text box may have reset the flag since
            // InitializeResources ran.
            txtWebTemplate.AllowUserInput = false;
        }


        protected void btnWebTemplates_OnClick(object sender, EventArgs e)
        {
            // The template browser opens only when the design-time site resolves and the user has
            // confirmed it.
            if (IsValidSharePointSite(true) == ModalWindowButtonTypes.Ok)
            {
                if (_browserDialog != null)
                {
                    // The previous dialog is disposed before a new one is made, so only one dialog
                    // is ever held.
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }

                // Initialize the window
                _browserDialog = new WF.DialogWindow(Wizard.Host);

                // Initialize the settings
                _browserDialog.ReturnSelectedObject = true;
                _browserDialog.Type = WF.BrowserType.WebTemplates;

                using (SharePointValidation validation = new SharePointValidation(CredCache))
                {
                    _browserDialog.SiteURL = validation.GetSharePointSite(EventItem.SiteURL, WizardDefinition.DesignTimeSiteURL);
                }
                _browserDialog.CredentialCache = CredCache;
                _browserDialog.ResultField = txtWebTemplate;

                // Register for the event
                _browserDialog.OKClicked += new EventHandler(browserDialog_OKClicked);

                // Show window
                _browserDialog.ShowDialog();
                // Credentials entered in the dialog are written back so later site lookups reuse
                // them.
                CredCache = _browserDialog.CredentialCache;

                // Map back
                if (_browserDialog.SelectedWebtemplate != null)
                {
                    // A new field replaces the old name instead of adding to it, so the name holds
                    // only the template just selected.
                    EventItem.WebTemplateName = new K2Field(EventItem);
                    EventItem.WebTemplateName.Parts.Add(_browserDialog.SelectedWebtemplate.Name.ToString());
                }
            }
        }

        private void browserDialog_OKClicked(object sender, EventArgs e)
        {
            // The handler removes itself after one call so repeated dialogs do not pile up
            // subscriptions.
            _browserDialog.OKClicked -= browserDialog_OKClicked;
        }

        #endregion

        #region Validation Methods
           /// <summary>
        /// This method checks if the K2Textbox is empty
        /// </summary>
        /// <param name="k2Textbox"></param>
        /// <param name="textBlock"></param>
        /// <returns></returns>
        private bool K2TextboxIsEmpty(SourceCode.Workflow.WizardFramework.Controls.K2TextBox k2Textbox, TextBlock textBlock)
        {
            bool isEmpty = false;
            isEmpty = Wizards.Validation.StandardValidation.IsEmpty(k2Textbox);
            if (isEmpty)
                ShowK2Error(k2Textbox, SPSharedResources.errorEmptyField.Replace("{0}", textBlock.Text));
            return isEmpty;
        }

        /// <summary>
        /// Validates if a value exists that has the specific characters only.
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        private bool IsValidSharePointSiteExpression(string site)
        {
            // The evaluator returns true when the site expression is invalid, so its result is
            // negated here.
            return !SharePointValidation.EvaluateSharePointSiteExpression(site);
        }

        /// <summary>
        /// This method validates the input of the k2textbox control. This method checks if the user has clicked on the textbox control and clicked on the search button
        /// </summary>
        /// <returns></returns>
        private ModalWindowButtonTypes IsValidSharePointSite(bool isRequired)
        {
            K2Field designTimeSharePointSite = WizardDefinition.DesignTimeSiteURL;
            ModalWindowButtonTypes returnValue = ModalWindowButtonTypes.Ok;

            using (SharePointValidation validation = new SharePointValidation(WizardHost, EventItem, CredCache))
            {
                returnValue = validation.EvaluateDesignTimeSharePointSite(EventItem.SiteURL, ref designTimeSharePointSite, isRequired);
            }

            // Written back because the evaluation may replace the design-time site through the ref
            // parameter.
            WizardDefinition.DesignTimeSiteURL = designTimeSharePointSite;

            return returnValue;
        }
        #endregion

    }
}
