/*
 * A wizard page that lets the user pick a SharePoint site, and optionally a list or library and a
 * content type, as field values. Each constructor stores the given fields and flags. OnActivate
 * then calls InitializePage, which shows only the rows whose stored field is non-null, marks those
 * parts as in use, and sets up read-only boxes and browse buttons. The browse buttons check
 * earlier entries through the shared SharePointValidation object before opening a browser dialog
 * that writes the choice into a text box. OnValidate runs similar checks in order, and
 * OnDeactivate copies edited box fields back so that NewSite, NewList and NewContentType can
 * return them.
 */
namespace SourceCode.Workflow.Wizards.SharePoint
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.VisualDesigners.WizardHost;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Workflow.Wizards.SharePoint.Common;

    public partial class K2SPDialogPage : WizardPage
    {
        /// <summary>
        /// Created on first use by the ResourceManager getter, then reused until Dispose disposes
        /// it.
        /// </summary>
        private ResManager _resourceManager;
        /// <summary>
        /// The list browser's OK handler sets this to true when a document library is picked. Apart
        /// from the public setter, nothing in this class sets it back to false.
        /// </summary>
        private bool _isDocumentLibrary;
        #region Private Variables
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Holds the last dialog opened by RunSharePointBrowser. List_BrowserDialog_OKClicked reads
        /// its selection, and Dispose detaches its handlers and disposes it.
        /// </summary>
        Browser.DialogWindow browserDialog;
        /// <summary>
        /// The browser kind opened by the list button. It also chooses the list or library label in
        /// InitializePage, and which not-enabled warning text the content type checks show.
        /// </summary>
        Browser.BrowserType _browserType = Browser.BrowserType.AllLists;
        /// <summary>
        /// The browser kind opened by the content type button. Only the overload that takes
        /// contentTypeBrowserType changes it from ContentTypes.
        /// </summary>
        Browser.BrowserType _contentTypeBrowserType = Browser.BrowserType.ContentTypes;
        /// <summary>
        /// OnValidate compares this to "NONE" after upper-casing it. Any other value makes the
        /// site's web template be checked against it. Overloads that take no template leave it at
        /// "None", so for them no template check runs.
        /// </summary>
        private string _webTemplate = "None";
        /// <summary>
        /// Supplies the window handle for modal messages. It is also passed to each browser dialog
        /// and to the text boxes' context services.
        /// </summary>
        private IWizardHostService _wizardHost;
        /// <summary>
        /// These three belong to each instance of this page. Constructors set them, and
        /// Dispose sets them to null.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field _SharePointSite;
        private SourceCode.Workflow.Authoring.K2Field _SharePointList;
        private SourceCode.Workflow.Authoring.K2Field _SharePointContentType;
        /// <summary>
        /// InitializePage sets each Implement flag for a non-null stored field, and nothing clears
        /// them. They gate the checks in OnValidate, the write-back in OnDeactivate, the browse
        /// buttons and the New properties.
        /// </summary>
        private bool _ImplementSharePointSite;
        private bool _ImplementSharePointList;
        private bool _ImplementSharePointContentType;
        /// <summary>
        /// InitializePage sets this while setting up the list row, before the content type row
        /// reads it.
        /// </summary>
        private bool _EvaluateSharePointContentType = false;
        /// <summary>
        /// Passed to the validation helper and to every browser dialog. Constructors reject null.
        /// </summary>
        private System.Net.CredentialCache _credentialCache;
        /// <summary>
        /// List_BrowserDialog_OKClicked writes this from the selected library or list, and it
        /// decides whether the content type box is unlocked. When a selection sets neither, the
        /// value from an earlier OK click stays.
        /// </summary>
        private bool BrowserListHasContentTypesEnabled;
        /// <summary>
        /// Written by the list browser's OK handler: from the library's folder creation setting, or
        /// true for a plain list.
        /// </summary>
        private bool BrowserListHasFoldersEnabled;
        #endregion

        /// <summary>
        /// True only for overloads that take per-field read-only flags. While it is false,
        /// InitializePage ignores the three read-only flags.
        /// </summary>
        private bool _ImplementReadOnlyFields;
        /// <summary>
        /// Comes from isContentTypeRequired. It makes OnValidate require and check a content type,
        /// and InitializeK2 copies it to the content type box's IsRequired.
        /// </summary>
        private bool _requireContentType;
        /// <summary>
        /// Starts equal to the required flag. The list OK handler sets it to whether the picked
        /// list has content types enabled.
        /// </summary>
        private bool _isContentTypeSupported;
        /// <summary>
        /// A read-only flag makes InitializePage show a copied value in a locked box, and stops
        /// OnDeactivate from copying that box back.
        /// </summary>
        private bool _readOnlySite;
        private bool _readOnlyList;
        private bool _readOnlyContentType;

        /// <summary>
        /// Overload with per-field read-only flags but no content type requirement.
        /// _requireContentType stays false, so OnValidate accepts the content type box without
        /// checking its value.
        /// </summary>
        public K2SPDialogPage(IWizardHostService wizardHost, SourceCode.Workflow.Authoring.K2Field sharePointSite, bool readOnlySite, SourceCode.Workflow.Authoring.K2Field sharePointList, bool readOnlyList, SourceCode.Workflow.Authoring.K2Field sharePointContentType, bool readOnlyContentType, Browser.BrowserType browserType, System.Net.CredentialCache credentialCache)
        {
            this.PageHelpIndex = "39007";
            // Every overload throws here before building the validation helper, which gets the
            // same cache.
            if (credentialCache == null)
                throw new System.ArgumentNullException("credentialCache");
            _sharePointValidation = new SharePointValidation(credentialCache);

            _wizardHost = wizardHost;
            _SharePointSite = sharePointSite;
            _SharePointList = sharePointList;
            _SharePointContentType = sharePointContentType;
            _browserType = browserType;
            _credentialCache = credentialCache;
            _ImplementReadOnlyFields = true;
            _readOnlySite = readOnlySite;
            _readOnlyList = readOnlyList;
            _readOnlyContentType = readOnlyContentType;
            // The stored fields are not read until OnActivate calls InitializePage, so the rows
            // only reflect them from then on.
            this.InitializeComponent();
        }

        /// <summary>
        /// Overload without read-only flags or a content type requirement. _ImplementReadOnlyFields
        /// stays false, so every shown box stays editable and OnDeactivate copies all of them back.
        /// </summary>
        public K2SPDialogPage(IWizardHostService wizardHost, SourceCode.Workflow.Authoring.K2Field sharePointSite, SourceCode.Workflow.Authoring.K2Field sharePointList, SourceCode.Workflow.Authoring.K2Field sharePointContentType, Browser.BrowserType browserType, System.Net.CredentialCache credentialCache)
        {
            this.PageHelpIndex = "39007";
            if (credentialCache == null)
                throw new System.ArgumentNullException("credentialCache");

            _sharePointValidation = new SharePointValidation(credentialCache);

            _wizardHost = wizardHost;
            _SharePointSite = sharePointSite;
            _SharePointList = sharePointList;
            _SharePointContentType = sharePointContentType;
            _browserType = browserType;
            _credentialCache = credentialCache;
            this.InitializeComponent();
        }

        /// <summary>
        /// The ref parameters are only read and never assigned. Callers get the edited values
        /// through NewSite, NewList and NewContentType, not through the refs.
        /// </summary>
        public K2SPDialogPage(IWizardHostService wizardHost, ref SourceCode.Workflow.Authoring.K2Field sharePointSite, bool readOnlySite, ref SourceCode.Workflow.Authoring.K2Field sharePointList, bool readOnlyList, ref SourceCode.Workflow.Authoring.K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, Browser.BrowserType browserType, System.Net.CredentialCache credentialCache, string webTemplate)
        {
            this.PageHelpIndex = "39007";
            if (credentialCache == null)
                throw new System.ArgumentNullException("credentialCache");

            _sharePointValidation = new SharePointValidation(credentialCache);

            _wizardHost = wizardHost;
            _SharePointSite = sharePointSite;
            _SharePointList = sharePointList;
            _SharePointContentType = sharePointContentType;
            _requireContentType = isContentTypeRequired;
            // Support starts equal to the requirement, and the list browser's OK handler can
            // change it later.
            _isContentTypeSupported = isContentTypeRequired;
            _browserType = browserType;
            _credentialCache = credentialCache;
            _ImplementReadOnlyFields = true;
            _readOnlySite = readOnlySite;
            _readOnlyList = readOnlyList;
            _readOnlyContentType = readOnlyContentType;
            // OnValidate checks the site against this template unless it equals "None" in any
            // letter case.
            _webTemplate = webTemplate;
            this.InitializeComponent();
        }

        /// <summary>
        /// Same as the overload above, plus the browser kind for the content type button.
        /// RunSharePointBrowser handles DocumentSets the same way as ContentTypes.
        /// </summary>
        public K2SPDialogPage(IWizardHostService wizardHost, ref SourceCode.Workflow.Authoring.K2Field sharePointSite, bool readOnlySite, ref SourceCode.Workflow.Authoring.K2Field sharePointList, bool readOnlyList, ref SourceCode.Workflow.Authoring.K2Field sharePointContentType, bool readOnlyContentType, bool isContentTypeRequired, Browser.BrowserType browserType, System.Net.CredentialCache credentialCache, string webTemplate, Browser.BrowserType contentTypeBrowserType)
        {
            this.PageHelpIndex = "39007";
            if (credentialCache == null)
                throw new System.ArgumentNullException("credentialCache");

            _sharePointValidation = new SharePointValidation(credentialCache);

            _wizardHost = wizardHost;
            _SharePointSite = sharePointSite;
            _SharePointList = sharePointList;
            _SharePointContentType = sharePointContentType;
            _requireContentType = isContentTypeRequired;
            _isContentTypeSupported = isContentTypeRequired;
            _browserType = browserType;
            _credentialCache = credentialCache;
            _ImplementReadOnlyFields = true;
            _readOnlySite = readOnlySite;
            _readOnlyList = readOnlyList;
            _readOnlyContentType = readOnlyContentType;
            _webTemplate = webTemplate;
            _contentTypeBrowserType = contentTypeBrowserType;
            this.InitializeComponent();
        }
        /// <summary>
        /// Overload with a content type requirement but no read-only handling, and no web template,
        /// so the template check never runs.
        /// </summary>
        public K2SPDialogPage(IWizardHostService wizardHost, ref SourceCode.Workflow.Authoring.K2Field sharePointSite, ref SourceCode.Workflow.Authoring.K2Field sharePointList, ref SourceCode.Workflow.Authoring.K2Field sharePointContentType, bool isContentTypeRequired, Browser.BrowserType browserType, System.Net.CredentialCache credentialCache)
        {
            this.PageHelpIndex = "39007";
            if (credentialCache == null)
                throw new System.ArgumentNullException("credentialCache");

            _sharePointValidation = new SharePointValidation(credentialCache);

            _wizardHost = wizardHost;
            _SharePointSite = sharePointSite;
            _SharePointList = sharePointList;
            _SharePointContentType = sharePointContentType;
            _requireContentType = isContentTypeRequired;
            _isContentTypeSupported = isContentTypeRequired;
            _browserType = browserType;
            _credentialCache = credentialCache;
            this.InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// Hides the base property. It creates a ResManager for a fixed resource base name on first
        /// access.
        /// </summary>
        public new ResManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Controls.Dialog.Resources.Resource");
                return _resourceManager;
            }
        }

        /// <summary>
        /// Hides the base CI property. It returns the current UI culture on every call and is used
        /// for the label lookups in InitializePage.
        /// </summary>
        public new System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        /// <summary>
        /// Null unless the page was activated with a non-null site field. The value is the stored
        /// field, updated on deactivate or browse.
        /// </summary>
        public SourceCode.Workflow.Authoring.K2Field NewSite
        {
            get
            {
                if (_ImplementSharePointSite)
                    return _SharePointSite;
                else
                    return null;
            }
        }

        /// <summary>
        /// Same pattern as NewSite: null unless InitializePage found a non-null list field.
        /// </summary>
        public SourceCode.Workflow.Authoring.K2Field NewList
        {
            get
            {
                if (_ImplementSharePointList)
                    return _SharePointList;
                else
                    return null;
            }
        }

        public SourceCode.Workflow.Authoring.K2Field NewContentType
        {
            get
            {
                if (_ImplementSharePointContentType)
                    return _SharePointContentType;
                else
                    return null;
            }
        }

        /// <summary>
        /// Inside this class only the list browser's OK handler assigns it, and only to true.
        /// </summary>
        public bool IsDocumentLibrary
        {
            get
            {
                return _isDocumentLibrary;
            }
            set
            {
                _isDocumentLibrary = value;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Rebuilds the layout each time the page becomes active, so the rows and buttons follow
        /// the stored fields, which OnDeactivate may have replaced on an earlier visit.
        /// </summary>
        protected override bool OnActivate()
        {
            InitializePage();
            return base.OnActivate();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Attached once here and detached in Dispose. The handlers are named MouseDown but are
            // bound to Click.
            this.CMDGetList.Click += new RoutedEventHandler(CMDGetList_MouseDown);
            this.CMDGetList.IsEnabled = true;
            this.CMDGetContentType.Click += new RoutedEventHandler(CMDGetContentType_MouseDown);
            this.CMDGetContentType.IsEnabled = true;
            // Lets ResManager load localized strings into this page's controls.
            InitializeResources();
        }

        /// <summary>
        /// Writes the edited box fields back to the stored fields on leaving the page. Read-only
        /// fields are skipped, because their boxes hold a plain value copy made by
        /// ImplementReadOnlyField, not the caller's field.
        /// </summary>
        protected override bool OnDeactivate()
        {
            if (this._ImplementSharePointSite && !_readOnlySite)
                _SharePointSite = this.K2TxTSharePointSite.K2Field;
            if (this._ImplementSharePointList && !_readOnlyList)
                _SharePointList = this.K2TxTSharePointList.K2Field;
            if (this._ImplementSharePointContentType && !_readOnlyContentType)
                _SharePointContentType = this.K2TxTSharePointContentType.K2Field;
            return base.OnDeactivate();
        }

        protected override bool OnValidate()
        {
            bool isValid = true;

            // Clears errors from an earlier pass so only this pass's failure is shown.
            HideK2Error(this.K2TxTSharePointSite);
            HideK2Error(this.K2TxTSharePointList);
            HideK2Error(this.K2TxTSharePointContentType);

            // The checks form one else-if chain: site empty, site exists, site template, list
            // empty, list exists, then content type. Only the first failure is shown, and the
            // later checks, which may reach the server, are skipped. For example, an empty site
            // box shows the empty-URL error and the list is never tested. The site emptiness check
            // runs even when no site field was given.
            if (this.K2TxTSharePointSite.IsEmpty)
            {
                ShowK2Error(this.K2TxTSharePointSite, SPSharedResources.errorEmptySiteURL); isValid = isValid && false;
            }
            else if (this._ImplementSharePointSite && !this._sharePointValidation.IsSite(this.K2TxTSharePointSite.K2Field))
            {
                ShowK2Error(this.K2TxTSharePointSite, this._sharePointValidation.ErrorMessage); isValid = isValid && false;
            }
            else if (this._ImplementSharePointSite && this._webTemplate.ToUpper() != "NONE" && !this._sharePointValidation.IsWebTemplateType(this.K2TxTSharePointSite.K2Field, this._webTemplate))
            {
                ShowK2Error(this.K2TxTSharePointSite, SPSharedResources.errorSiteTemplateMismatch); isValid = isValid && false;
            }
            else if (this._ImplementSharePointList && this.K2TxTSharePointList.IsEmpty)
            {
                ShowK2Error(this.K2TxTSharePointList, SPSharedResources.errorEmptyList); isValid = isValid && false;
            }
            else if (this._ImplementSharePointList && !this._sharePointValidation.IsList(this.K2TxTSharePointSite.K2Field, this.K2TxTSharePointList.K2Field))
            {
                ShowK2Error(this.K2TxTSharePointList, this._sharePointValidation.ErrorMessage); isValid = isValid && false;
            }
            else if (this._ImplementSharePointContentType) // SPContentType
            {
                // When a content type is optional, an empty box passes. A non-empty optional box
                // also gets no further check, because the inner block acts only when a content
                // type is required.
                if (this.K2TxTSharePointContentType.IsEmpty && !_requireContentType)
                {
                    isValid = isValid && true;
                }
                else
                {
                    if (_requireContentType)
                    {
                        // When the list has no content types installed, or has them not enabled, a
                        // message is shown, the box is cleared, and the page stays valid. A
                        // required content type is only enforced when the list can hold one.
                        if (!this.IsContentTypesInstalled(this.K2TxTSharePointSite.K2Field, this.K2TxTSharePointList.K2Field))
                        {
                            // Only a Close button is offered, so when the message returns Close
                            // the box is cleared.
                            if (ModalWindow.ShowMessage(this._wizardHost.WindowHandle, SPSharedResources.Invalid_ContentType_Environment_Error_Header, SPSharedResources.warningCTNoAvailCTs, ModalWindowButtonTypes.Close) == ModalWindowButtonTypes.Close)
                            {
                                isValid = isValid && true;
                                this.K2TxTSharePointContentType.Clear();
                            }
                        }
                        else if (!this.IsContentTypesEnabled(this.K2TxTSharePointSite.K2Field, this.K2TxTSharePointList.K2Field))
                        {
                            // The wording depends on whether the list button browses document
                            // libraries.
                            string errorMessage = _browserType.Equals(Browser.BrowserType.DocumentLibraries) ? SPSharedResources.warningCTNotEnabledDocLib : SPSharedResources.warningCTNotEnabledList;
                            if (ModalWindow.ShowMessage(this._wizardHost.WindowHandle, SPSharedResources.Invalid_ContentType_Environment_Error_Header, errorMessage, ModalWindowButtonTypes.Close) == ModalWindowButtonTypes.Close)
                            {
                                isValid = isValid && true;
                                this.K2TxTSharePointContentType.Clear();
                            }
                        }
                        else
                        {
                            // An empty box fails here. Otherwise the content type is checked
                            // against the site and list through the validation helper, which
                            // supplies the error text.
                            if (this.K2TxTSharePointContentType.IsEmpty)
                            {
                                ShowK2Error(this.K2TxTSharePointContentType, SPSharedResources.errorEmptyContentType); isValid = isValid && false;
                            }
                            else if (isValid && !this._sharePointValidation.IsContentType(this.K2TxTSharePointSite.K2Field, this.K2TxTSharePointList.K2Field, this.K2TxTSharePointContentType.K2Field))
                            {
                                ShowK2Error(this.K2TxTSharePointContentType, this._sharePointValidation.ErrorMessage); isValid = isValid && false;
                            }
                        }
                    }
                }
            }

            // Runs whatever the result, so after validation an unused list or content type part
            // has a null stored field.
            if (!_ImplementSharePointList)
                _SharePointList = null;

            if (!_ImplementSharePointContentType)
                _SharePointContentType = null;
            
            return isValid;
        }
        #endregion

        #region Private Events
        /// <summary>
        /// Checks the site before opening the list browser. Any exception from the checks or the
        /// browser is swallowed, so a failure leaves the page as it was. The box's field is copied
        /// into the site field even when validation then fails.
        /// </summary>
        private void CMDGetList_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                HideK2Error(this.K2TxTSharePointSite);
                HideK2Error(this.K2TxTSharePointList);
                HideK2Error(this.K2TxTSharePointContentType);

                _SharePointSite = this.K2TxTSharePointSite.K2Field;

                // When no site field was given, these checks are skipped and the browser opens
                // with whatever field the site box holds.
                if (_ImplementSharePointSite)
                {
                    if (this.K2TxTSharePointSite.IsEmpty)
                    {
                        ShowK2Error(this.K2TxTSharePointSite, SPSharedResources.errorEmptySiteURL);
                        return;
                    }
                    else if (this._ImplementSharePointSite && !this._sharePointValidation.IsSite(_SharePointSite))
                    {
                        ShowK2Error(this.K2TxTSharePointSite, this._sharePointValidation.ErrorMessage);
                        return;
                    }
                }

                // The browser writes its selection into the list box. For list and library kinds,
                // List_BrowserDialog_OKClicked then updates the content type row.
                RunSharePointBrowser(_browserType, this.K2TxTSharePointList, _SharePointSite);
            }
            catch { }
        }

        /// <summary>
        /// Validates site, then list, before opening the content type browser. The first failure
        /// returns early. Both site and list fields are overwritten from the boxes first.
        /// </summary>
        private void CMDGetContentType_MouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                HideK2Error(this.K2TxTSharePointSite);
                HideK2Error(this.K2TxTSharePointList);
                HideK2Error(this.K2TxTSharePointContentType);

                _SharePointSite = this.K2TxTSharePointSite.K2Field;
                // Both fields are needed below: the content type checks and the browser's site
                // scope read them.
                _SharePointList = this.K2TxTSharePointList.K2Field;

                // SharePointSite
                if (_ImplementSharePointSite)
                {
                    if (this.K2TxTSharePointSite.IsEmpty)
                    {
                        ShowK2Error(this.K2TxTSharePointSite, SPSharedResources.errorEmptySiteURL);
                        return;
                    }
                    else if (this._ImplementSharePointSite && !this._sharePointValidation.IsSite(_SharePointSite))
                    {
                        ShowK2Error(this.K2TxTSharePointSite, this._sharePointValidation.ErrorMessage);
                        return;
                    }
                }

                // SPList
                if (_ImplementSharePointList)
                {
                    if (this.K2TxTSharePointList.IsEmpty)
                    {
                        ShowK2Error(this.K2TxTSharePointList, SPSharedResources.errorEmptyList);
                        return;
                    }
                    else if (this._ImplementSharePointList && !this._sharePointValidation.IsList(_SharePointSite, _SharePointList))
                    {
                        ShowK2Error(this.K2TxTSharePointList, this._sharePointValidation.ErrorMessage);
                        return;
                    }
                }

                // SPContentType
                if (_ImplementSharePointContentType)
                {
                    // If the list has no content types installed, or has them not enabled, a
                    // Close-only message is shown and the browser is not opened.
                    if (!this.IsContentTypesInstalled(_SharePointSite, _SharePointList))
                    {
                        if (ModalWindow.ShowMessage(this._wizardHost.WindowHandle, SPSharedResources.Invalid_ContentType_Environment_Error_Header, SPSharedResources.warningCTNoAvailCTs, ModalWindowButtonTypes.Close) == ModalWindowButtonTypes.Close)
                            return;
                    }
                    else if (!this.IsContentTypesEnabled(_SharePointSite, _SharePointList))
                    {
                        string errorMessage = _browserType.Equals(Browser.BrowserType.DocumentLibraries) ? SPSharedResources.warningCTNotEnabledDocLib : SPSharedResources.warningCTNotEnabledList;
                        if (ModalWindow.ShowMessage(this._wizardHost.WindowHandle, SPSharedResources.Invalid_ContentType_Environment_Error_Header, errorMessage, ModalWindowButtonTypes.Close) == ModalWindowButtonTypes.Close)
                            return;
                    }
                }

                // RunSharePointBrowser scopes this browser to the list box's current design-time
                // value.
                RunSharePointBrowser(_contentTypeBrowserType, this.K2TxTSharePointContentType, _SharePointSite);
            }
            catch { }

        }
        #endregion

        #region Private Methods
        private void InitializeResources()
        {
            this.ResourceManager.InitializeResources(this);
        }

        /// <summary>
        /// Returns a fixed pixel height. InitializePage uses 0 to collapse a row.
        /// </summary>
        private GridLength GridLength(double val)
        {
            return new GridLength(val);
        }

        /// <summary>
        /// Starts with every row collapsed and both buttons hidden, then shows a row for each
        /// non-null stored field, in site, list, content type order. The list and content type rows
        /// read flags set by the rows before them, so this order matters. It ends by applying the
        /// box settings and choosing the list label.
        /// </summary>
        private void InitializePage()
        {
            // Disable all controls
            #region
            this.RowSharePointSite.Height = GridLength(0);
            this.RowSharePointList.Height = GridLength(0);
            this.RowSharePointContentType.Height = GridLength(0);

            // A part whose stored field is null keeps a zero-height row and a hidden button.
            this.CMDGetList.Visibility = System.Windows.Visibility.Hidden;
            this.CMDGetContentType.Visibility = System.Windows.Visibility.Hidden;
            #endregion

            // Enable selected controls
            #region SharePointSite
            if (_SharePointSite != null)
            {
                // From here NewSite, OnValidate and both browse handlers treat the site as in use.
                this._ImplementSharePointSite = true;

                this.K2TxTSharePointSite.K2Field = _SharePointSite;

                // When the site's design-time value is empty or equals this fixed GUID string,
                // ReadEnvironmentUrl puts the environment's site in the box instead. The stored
                // field stays unchanged until OnDeactivate.
                if (_SharePointSite.DesignTimeValue.Length > 0 && _SharePointSite.DesignTimeValue == "{F80D552A-515D-40de-87EE-3A3BC7087BF0}")
                {
                    ReadEnvironmentUrl();

                }
                else if (_SharePointSite.DesignTimeValue.Length == 0)
                {
                    ReadEnvironmentUrl();
                }

                // An Auto height shows the row at its content's size.
                this.RowSharePointSite.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                if (this._ImplementReadOnlyFields && this._readOnlySite)
                {
                    // The box gets a value copy, and OnDeactivate will not copy it back.
                    this.ImplementReadOnlyField(this.K2TxTSharePointSite, _SharePointSite);
                }
                this.K2TxTSharePointSite.Focus();
            }
            #endregion
            #region SharePointList
            if (_SharePointList != null)
            {
                this._ImplementSharePointList = true;

                this.K2TxTSharePointList.K2Field = _SharePointList;

                // When the list's design-time value equals this fixed GUID string, the box starts
                // with an empty field under the same parent instead of the stored one.
                if (_SharePointList.DesignTimeValue.Length > 0 && _SharePointList.DesignTimeValue == "{12C29B8E-ABCD-4043-B7F7-7044DCD93B25}")
                {
                    this.K2TxTSharePointList.K2Field = new K2Field(_SharePointList.Parent);
                }

                this.RowSharePointList.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                if (this._ImplementReadOnlyFields && this._readOnlyList)
                {
                    this.ImplementReadOnlyField(this.K2TxTSharePointList, _SharePointList);
                    // A read-only list shows its browse button, but disabled.
                    this.CMDGetList.Visibility = System.Windows.Visibility.Visible;
                    this.CMDGetList.IsEnabled = false;
                    // For a read-only list, content type browsing is evaluated if content types
                    // are installed or enabled on it. Both calls reach the server and are
                    // skipped when no site field was given.
                    if (_readOnlyList && _SharePointSite != null && IsContentTypesInstalled(_SharePointSite, _SharePointList))
                    {
                        this._EvaluateSharePointContentType = true;
                    }
                    else if (_readOnlyList && _SharePointSite != null && IsContentTypesEnabled(_SharePointSite, _SharePointList))
                    {
                        this._EvaluateSharePointContentType = true;
                    }
                    else
                    {
                        this._EvaluateSharePointContentType = false;
                    }

                }
                else if (_ImplementSharePointSite && !_readOnlyList)
                {
                    this.CMDGetList.Visibility = System.Windows.Visibility.Visible;
                    this.CMDGetList.IsEnabled = true;
                    this._EvaluateSharePointContentType = true;
                }
                this.K2TxTSharePointList.Focus();
            }
            #endregion
            #region SharePointContentType
            if (_SharePointContentType != null)
            {
                this._ImplementSharePointContentType = true;

                this.K2TxTSharePointContentType.K2Field = _SharePointContentType;


                // Same substitution as for the list, with its own GUID string.
                if (_SharePointContentType.DesignTimeValue.Length > 0 && _SharePointContentType.DesignTimeValue == "{CCED894C-0F17-4f35-AD56-F42EBFB3DA69}")
                {
                    this.K2TxTSharePointContentType.K2Field = new K2Field(_SharePointContentType.Parent);
                }

                this.RowSharePointContentType.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                // A read-only content type shows a disabled button. An editable one with a site
                // gets an enabled button on both branches, and without a site the button stays
                // hidden.
                if (this._ImplementReadOnlyFields && this._readOnlyContentType)
                {
                    this.ImplementReadOnlyField(this.K2TxTSharePointContentType, _SharePointContentType);
                    this.CMDGetContentType.Visibility = System.Windows.Visibility.Visible;
                    this.CMDGetContentType.IsEnabled = false;
                }
                else if (_ImplementSharePointSite && !_readOnlyContentType)
                {
                    if (_EvaluateSharePointContentType)
                    {
                        this.CMDGetContentType.Visibility = System.Windows.Visibility.Visible;
                        this.CMDGetContentType.IsEnabled = true;
                    }
                    else
                    {
                        this.CMDGetContentType.Visibility = System.Windows.Visibility.Visible;
                        this.CMDGetContentType.IsEnabled = true;
                    }
                }
                this.K2TxTSharePointList.Focus();
            }
            #endregion

            // Runs after the boxes have their fields. It sets AllowUserInput to true on all three
            // boxes and sets the required flags.
            InitializeK2();

            // Only Lists and DocumentLibraries change the label. Other kinds, such as the default
            // AllLists, keep the text loaded by InitializeResources.
            if (this._browserType == Browser.BrowserType.Lists)
                this.K2SPDialog_Content_lblLibrary.Content = this.ResourceManager.GetString("K2SPDialog_Content_lblList", CI);
            else if (this._browserType == Browser.BrowserType.DocumentLibraries)
                this.K2SPDialog_Content_lblLibrary.Content = this.ResourceManager.GetString("K2SPDialog_Content_lblLibrary", CI);
        }

        /// <summary>
        /// Gives the box a new field that holds only the source field's design-time value, as one
        /// ValueTypePart. The box is therefore not bound to the caller's field object. The box is
        /// then made read-only.
        /// </summary>
        private void ImplementReadOnlyField(SourceCode.Workflow.WizardFramework.Controls.K2TextBox K2TextBox, SourceCode.Workflow.Authoring.K2Field K2Field)
        {
            SourceCode.Workflow.Authoring.K2Field k2fieldvalue = new SourceCode.Workflow.Authoring.K2Field();
            k2fieldvalue.Parts.Add(new SourceCode.Workflow.Design.ValueTypePart(K2Field.DesignTimeValue));
            K2TextBox.K2Field = k2fieldvalue;
            this.K2TxTSharePointSite.AllowUserInput = false;
            K2TextBox.IsReadOnly = true;
        }

        /// <summary>
        /// Passes the design-time strings, while the installed check passes the fields themselves.
        /// Both fields must be non-null, since their DesignTimeValue is read here.
        /// </summary>
        private bool IsContentTypesEnabled(K2Field sharePointSite, K2Field sharePointList)
        {
            return this._sharePointValidation.IsContentTypesEnabled(sharePointSite.DesignTimeValue, sharePointList.DesignTimeValue);
        }

        /// <summary>
        /// Hands the fields to the validation helper, which may query the server through the
        /// credentials it was built with.
        /// </summary>
        private bool IsContentTypesInstalled(K2Field sharePointSite, K2Field sharePointList)
        {
            return this._sharePointValidation.IsContentTypesInstalled(sharePointSite, sharePointList);
        }

        /// <summary>
        /// Each box takes one field made only of ValueTypePart parts and rejects drag and drop.
        /// Site and list are always required, and the content type only when _requireContentType is
        /// set. Context services from the wizard host are then added to each box.
        /// </summary>
        private void InitializeK2()
        {
            System.Type[] K2Filter = new System.Type[] { typeof(SourceCode.Workflow.Design.ValueTypePart) };

            this.K2TxTSharePointSite.SingleField = true;
            this.K2TxTSharePointSite.AllowUserInput = true;
            this.K2TxTSharePointSite.IsRequired = true;
            this.K2TxTSharePointSite.AllowDrop = false;
            this.K2TxTSharePointSite.FieldPartFilter = K2Filter;

            this.K2TxTSharePointList.SingleField = true;
            this.K2TxTSharePointList.AllowUserInput = true;
            this.K2TxTSharePointList.IsRequired = true;
            this.K2TxTSharePointList.AllowDrop = false;
            this.K2TxTSharePointList.FieldPartFilter = K2Filter;

            this.K2TxTSharePointContentType.SingleField = true;      
            this.K2TxTSharePointContentType.AllowUserInput = true;
            this.K2TxTSharePointContentType.AllowDrop = false; 
                        
            if (_requireContentType)
            {                
                this.K2TxTSharePointContentType.IsRequired = true;                
            }
            else
            {
                this.K2TxTSharePointContentType.IsRequired = false;                
            }
            
            this.K2TxTSharePointContentType.FieldPartFilter = K2Filter;

            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTSharePointSite, _wizardHost);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTSharePointList, _wizardHost);
            SourceCode.Workflow.Wizards.SharePoint.Common.Shared.AddContextService(this.K2TxTSharePointContentType, _wizardHost);
        }

        /// <summary>
        /// Sets up a new modal dialog with the site field, the target box, the credentials, hidden
        /// items excluded and the selected object returned, then shows it. Any exception returns
        /// false, and both callers discard the result. List and library kinds get the list
        /// handlers. Content type and document set kinds get the parent list value and their own
        /// handlers. Other kinds, such as AllLists, get no handlers, so the content type row is not
        /// updated after the choice.
        /// </summary>
        private bool RunSharePointBrowser(Browser.BrowserType sharePointBrowserType, K2TextBox resultField, K2Field urlField)
        {
            try
            {
                this.browserDialog = new Browser.DialogWindow(_wizardHost);
                this.browserDialog.Type = sharePointBrowserType;
                this.browserDialog.SiteURL = urlField;
                this.browserDialog.ResultField = resultField;
                browserDialog.ViewHidden = false;
                browserDialog.ReturnSelectedObject = true;
                browserDialog.CredentialCache = _credentialCache;

                if (sharePointBrowserType == Browser.BrowserType.Lists || sharePointBrowserType == Browser.BrowserType.DocumentLibraries)
                {
                    browserDialog.OKClicked += new EventHandler(List_BrowserDialog_OKClicked);
                    browserDialog.CancelClicked += new EventHandler(List_BrowserDialog_CancelClicked);
                }
                else if (sharePointBrowserType == Browser.BrowserType.ContentTypes || sharePointBrowserType == Browser.BrowserType.DocumentSets)
                {
                    // Scopes the dialog to the list currently in the list box.
                    browserDialog.ParentValue = this.K2TxTSharePointList.K2Field.DesignTimeValue;
                    browserDialog.OKClicked += new EventHandler(ContentType_BrowserDialog_OKClicked);
                    browserDialog.CancelClicked += new EventHandler(ContentType_BrowserDialog_CancelClicked);
                }
                
                browserDialog.ShowDialog();                

                return true;
            }
            catch
            {
                return false;
            }
        }

        void ContentType_BrowserDialog_CancelClicked(object sender, System.EventArgs e)
        {

        }

        void ContentType_BrowserDialog_OKClicked(object sender, System.EventArgs e)
        {
           
        }

        void List_BrowserDialog_CancelClicked(object sender, System.EventArgs e)
        {
           
        }

        /// <summary>
        /// Reads the choice from the dialog and updates the content type row. For example, a
        /// library with content types enabled, while the content type is editable, clears the box,
        /// unlocks it and enables its button. A list without content types keeps the value but
        /// locks the box. When both a library and a list are set, the list's values win because
        /// they are read second.
        /// </summary>
        private void List_BrowserDialog_OKClicked(object sender, System.EventArgs e)
        {

            if (this.browserDialog.SelectedDocumentLibrary != null)
            {
                IsDocumentLibrary = true;
                BrowserListHasContentTypesEnabled = this.browserDialog.SelectedDocumentLibrary.ContentTypesEnabled;
                BrowserListHasFoldersEnabled = this.browserDialog.SelectedDocumentLibrary.EnableFolderCreation;
            }

            if (this.browserDialog.SelectedList != null)
            {
                BrowserListHasContentTypesEnabled = this.browserDialog.SelectedList.ContentTypesEnabled;
                // A plain list is always treated as allowing folders.
                BrowserListHasFoldersEnabled = true;
            }

            if (_ImplementSharePointContentType)
            {
                if (BrowserListHasContentTypesEnabled && !_readOnlyContentType)
                {
                    this.K2TxTSharePointContentType.Clear();
                    this.K2TxTSharePointContentType.IsReadOnly = false;
                    this.K2TxTSharePointContentType.AllowUserInput = true;
                    this.CMDGetContentType.IsEnabled = true;
                    this._isContentTypeSupported = true;
                }
                else
                {
                    this.K2TxTSharePointContentType.IsReadOnly = true;
                    this.K2TxTSharePointContentType.AllowUserInput = false;
                    this.CMDGetContentType.IsEnabled = true;
                    this._isContentTypeSupported = false;
                }

                // Only when a content type is required does the box's IsRequired follow support. A
                // required content type therefore becomes optional for a list without content
                // types.
                if (_requireContentType)
                {
                    this.K2TxTSharePointContentType.IsRequired = _isContentTypeSupported;
                }
            }
        }

        /// <summary>
        /// Builds an empty field under the site field's parent and lets the helper fill it from the
        /// environment. If it received a value, the box gets a clone of it; otherwise the box gets
        /// an empty field. _SharePointSite itself is not changed here.
        /// </summary>
        private void ReadEnvironmentUrl()
        {
            K2Field k2fieldPtr = new K2Field(_SharePointSite.Parent);
            this._sharePointValidation.ReadEnvironmentSharePointSite(k2fieldPtr);
            if (k2fieldPtr.DesignTimeValue.Length > 0)
            {
                this.K2TxTSharePointSite.K2Field = k2fieldPtr.Clone<SourceCode.Workflow.Authoring.K2Field>();
            }
            else
            {
                this.K2TxTSharePointSite.K2Field = new K2Field(_SharePointSite.Parent);
            }
        }
        #endregion

        /// <summary>
        /// Detaches every possible dialog handler, since only some were attached. The field
        /// references are cleared even when not disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The controls, the dialog, the validation helper and the resource manager are only
            // touched when disposing. The references below are cleared either way.
            if (disposing)
            {
                if (this.CMDGetList != null)
                    this.CMDGetList.Click -= new RoutedEventHandler(CMDGetList_MouseDown);
                if (this.CMDGetContentType != null)
                    this.CMDGetContentType.Click -= new RoutedEventHandler(CMDGetContentType_MouseDown);

                if (this.browserDialog != null)
                {
                    // All four handlers are removed, since which pair was attached depends on the
                    // last browser kind. Removing a handler that was never attached does nothing.
                    this.browserDialog.OKClicked -= new EventHandler(List_BrowserDialog_OKClicked);
                    this.browserDialog.OKClicked -= new EventHandler(ContentType_BrowserDialog_OKClicked);
                    this.browserDialog.CancelClicked -= new EventHandler(List_BrowserDialog_CancelClicked);
                    this.browserDialog.CancelClicked -= new EventHandler(ContentType_BrowserDialog_CancelClicked);
                }

                if (browserDialog != null)
                {
                    // Set to null after disposing so that a second Dispose skips it.
                    browserDialog.Dispose();
                    browserDialog = null;
                }
                // The helper was built in the constructor and is owned by this page, so it is
                // disposed here.
                if (this._sharePointValidation != null)
                    this._sharePointValidation.Dispose();
                if (this._resourceManager != null)
                    this._resourceManager.Dispose();
            }

            this._resourceManager = null;
            this._wizardHost = null;
            this._credentialCache = null;
            this._sharePointValidation = null;
             this._SharePointSite = null;
             this._SharePointList = null;
             this._SharePointContentType = null;

            base.Dispose(disposing);
        }
    }
}
