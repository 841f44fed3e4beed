/*
 * A WPF wizard page that lets the user pick a SharePoint document converter and name the page file
 * for a publishing server event, storing both on the event item's PublishingPageConverter.
 * OnSetPluginContext calls InitializePage, which binds the two K2 text boxes to the stored fields
 * and wires them to the wizard. Each activation rebinds the boxes, and in Create mode with no
 * converter saved yet it preloads the first converter read from the site. The browse button checks
 * the site, opens a DialogWindow of document converters and copies the chosen converter's id and
 * name back to the event item. Both deactivation and a passing validation call Save, which writes
 * the selection and both text box fields to the event item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using Shared = SourceCode.Workflow.Wizards.SharePoint.Common.Shared;
using SourceCode.Workflow.Design.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint.Publishing;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Browser;

namespace SourceCode.Workflow.Wizards.SharePoint.Publishing.CreatePageFromConverterFeature {
    
    /// <summary>
    /// Interaction logic for CMSConverterDestination.xaml.
    /// </summary>
    public partial class CMSConverterDestination : WizardPage {
        #region Private variables
        /// <summary>
        /// Created on first read of ResourceManager and disposed, then cleared, in Dispose.
        /// </summary>
        private ResManager _resourceManager;
        private IWizardHostService _wizardHostService;

        private IModalWindow _modalWindow;
        /// <summary>
        /// Set to the first converter found on the site in InitializeWizardMode; Save falls back to
        /// it in Create mode when the browser dialog gave no selection.
        /// </summary>
        private K2SPDocumentConverter _k2SPDocumentConverter;

        private string _sharePointSite = String.Empty;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CMSConverterDestination"/> class.
        /// </summary>
        public CMSConverterDestination(PersistableContainerObject dataObj) : base(dataObj) {
            this.InitializeComponent();
            // This handler is removed again in Dispose.
            this.Loaded += new RoutedEventHandler(CMSConverterDestination_Loaded);
        }

        #region Properties
        public IWizardHostService WizardHost {
            get { return _wizardHostService; }
            set { _wizardHostService = value; }
        }

        /// <summary>
        /// DataObject must be a PublishingServerEvent; with any other object the as-cast yields
        /// null and the member access throws. All converter reads and writes on this page go
        /// through this item.
        /// </summary>
        PublishingServerEventItem EventItem {
            get { return (DataObject as PublishingServerEvent).EventItem; }
        }

        public PublishingServerEventWizardDefinition WizardDefinition {
            get { return (DataObject as SourceCode.Workflow.Design.SharePoint.Publishing.PublishingServerEvent).WizardDefinition as PublishingServerEventWizardDefinition; }
        }

        public K2SPDocumentConverter K2SPDocumentConverter {
            get { return _k2SPDocumentConverter; }
            set { _k2SPDocumentConverter = value; }
        }

        public SharePointValidation SharePointValidation {
            get {
                // Built on first read, and only once WizardHost is set; before that the getter
                // returns null, so any validation call made through it would throw.
                if (this.WizardHost != null && _sharePointValidation == null) {
                    _sharePointValidation = new SharePointValidation(this.WizardHost, EventItem, EventItem.CredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }

        private SharePointValidation _sharePointValidation;

        public ResManager ResourceManager {
            get {
                // The resource set is loaded by its fixed base name on first use and reused
                // afterwards.
                if (_resourceManager == null)
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                return _resourceManager;
            }
        }

        public System.Globalization.CultureInfo CultureInfo {
            get {
                // Read fresh on each access, so a change of UI culture is picked up by the next
                // lookup.
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }
        #endregion
        #region Hooked Events
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }

        protected override bool OnActivate() {
            // Runs on every activation so the text boxes rebind to the event item's current
            // fields.
            this.LoadData();
            return base.OnActivate();
        }

        protected override bool OnDeactivate() {
            // Leaving the page always saves, whether or not validation has passed.
            this.Save();
            return base.OnDeactivate();
        }

        /// <summary> Validate the required input by the user.
        /// True if everything is correct. otherwise false.
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate() {
            // Converter
            if (StandardValidation.IsEmpty(K2TxTSharePointConverter)) {
                // Checks stop at the first failing field, so only one error is shown at a time;
                // the {0} placeholder is filled with a fixed label.
                this.ShowK2Error(K2TxTSharePointConverter, SPSharedResources.errorEmptyField.Replace("{0}", "Converter Name"));
                return false;
            } else {
                this.HideK2Error(K2TxTSharePointConverter);
            }

            // Page Filename
            if (StandardValidation.IsEmpty(K2TxTConverterFileName)) {
                this.ShowK2Error(K2TxTConverterFileName, SPSharedResources.errorEmptyField.Replace("{0}", "Page Name"));
                return false;
            } else {
                this.HideK2Error(K2TxTConverterFileName);
            }

            if (K2TxTConverterFileName.DesignTimeValue.Length != 0) {
                // Set content type extension
                if (StandardValidation.IsMimeType(K2TxTConverterFileName.DesignTimeValue, StandardValidation.MimeType.ANY)
                    && SharePointValidation.IsValueTypePartField(K2TxTConverterFileName.K2Field)) {
                    // When the name carries an extension and is a plain value part, it is replaced
                    // by a new field holding only the text before the first dot, so
                    // "report.v1.aspx" becomes "report".
                    K2Field newField = new K2Field(EventItem);
                    String strField = this.K2TxTConverterFileName.DesignTimeValue;
                    strField = strField.Remove(strField.IndexOf("."));
                    newField.Parts.Add(strField);
                    this.K2TxTConverterFileName.K2Field = newField;
                }

                // A true result from EvaluateSharePointFileExpression is treated as an invalid
                // item name and fails validation.
                if (SharePointValidation.EvaluateSharePointFileExpression(K2TxTConverterFileName.DesignTimeValue)) {
                    this.ShowK2Error(this.K2TxTConverterFileName, SPSharedResources.errorInvalidListItemName);
                    return false;
                }

                this.HideK2Error(this.K2TxTConverterFileName);
            }

            // Reached only when both fields pass, so only valid input is written before the base
            // validation runs.
            Save();

            return base.OnValidate();
        }

        protected internal virtual String OnGetInfoTipText() {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }

        protected override void OnSetPluginContext() {
            base.OnSetPluginContext();

            // InitializePage runs after the base call because InitializeK2 uses this.Wizard.
            this.InitializePage();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this._resourceManager != null)
                    this._resourceManager.Dispose();
                if (this._sharePointValidation != null)
                    this._sharePointValidation.Dispose();
                if (this._modalWindow != null) {
                    this._modalWindow.Dispose();
                    this._modalWindow = null;
                }
                if (this._sharePointBrowserWindow != null) {
                    // Handlers are removed before the dialog is disposed so the window no longer
                    // references this page.
                    _sharePointBrowserWindow.OKClicked -= new EventHandler(MyConverterOK);
                    _sharePointBrowserWindow.CancelClicked -= new EventHandler(MyConverterCancel);
                    this._sharePointBrowserWindow.Dispose();
                    this._sharePointBrowserWindow = null;
                }
                // Both text boxes are disposed and set to null, so no member may use them after
                // Dispose.
                if (K2TxTConverterFileName != null) {
                    K2TxTConverterFileName.Dispose();
                    K2TxTConverterFileName = null;
                }
                if (K2TxTSharePointConverter != null) {
                    this.K2TxTSharePointConverter.Dispose();
                    this.K2TxTSharePointConverter = null;
                }

                this.Loaded -= new RoutedEventHandler(CMSConverterDestination_Loaded);
            }

            // These references are cleared on both the disposing and the non-disposing path.
            _wizardHostService = null;
            _resourceManager = null;
            _k2SPDocumentConverter = null;
            _sharePointValidation = null;

            

            base.Dispose(disposing);
        }
        
        #endregion

        #region Events
        private void CMSConverterDestination_Loaded(object sender, RoutedEventArgs e) {

        }

        public void MyConverterCancel(object sender, EventArgs e) {
            // ReadSharePointConverter reads this flag after ShowDialog returns.
            this._bWindowOK = false;
        }

        public void MyConverterOK(object sender, EventArgs e) {
            this._bWindowOK = true;
        }

        private void CMDReadSharePointConverter_Click(object sender, RoutedEventArgs e) {
            // The site is checked as required; on failure the error appears on the converter box
            // and no dialog opens.
            bool isValidSharePointSite = IsValidSharePointSite(true);
            
            if (isValidSharePointSite == false) {
                this.ShowK2Error(K2TxTSharePointConverter, SharePointValidation.ErrorMessage);
                return;
            }

			// The browser gets the site that GetSharePointSite returns from the publishing
			// server's site and the wizard definition's site.
			ReadSharePointConverter(SharePointValidation.GetSharePointSite(EventItem.PublishingPageConverter.PublishingServer.SharePointSite, this.WizardDefinition.SharePointSite));
        }
        #endregion

        #region Methods
        private bool IsValidSharePointSite(bool required) {
            K2Field field = this.WizardDefinition.SharePointSite;

            bool result = false;
            // The field is passed by reference and may be replaced; only an OK result writes it
            // back to the wizard definition, any other result returns false.
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(EventItem.PublishingPageConverter.PublishingServer.SharePointSite, ref field, required) == ModalWindowButtonTypes.OK) {
                this.WizardDefinition.SharePointSite = field;
                result = true;
            }

            return result;
        }

        private bool IsValidSharePointListItem(bool required, StandardValidation.MimeType[] MimeTypeCollection) {
            return SharePointValidation.EvaluateDesignTimeSharePointListItem(this.K2TxTConverterFileName, required, MimeTypeCollection);
        }

        /// <summary>
        /// Builds a cache holding the process's default credentials for Negotiate and NTLM on the
        /// given URL; new Uri throws on a null, relative or malformed string.
        /// </summary>
        public static CredentialCache CreateCredential(string Url) {
            NetworkCredential objNetCredObject;
            CredentialCache objCache = new CredentialCache();
            Uri objUrl = new Uri(Url);

            //Add Negotiate and NTLM Credentials to cache for the URL and Auth Type.

            objNetCredObject = CredentialCache.DefaultCredentials.GetCredential(objUrl, "Negotiate");
            objCache.Add(objUrl, "Negotiate", objNetCredObject);

            objNetCredObject = CredentialCache.DefaultCredentials.GetCredential(objUrl, "NTLM");
            objCache.Add(objUrl, "NTLM", objNetCredObject);

            return objCache;
        }

        private void InitializeResources() {
            ResourceManager.InitializeResources(this);
        }

        private void ReadSharePointConverter(K2Field sharePointSite) {
            // Open selector to populate list libraries
            try {
                // A new dialog is built on every click, bound to the converter box and the event
                // item's credentials.
                _sharePointBrowserWindow = new DialogWindow(this.WizardHost);
                _sharePointBrowserWindow.Type = BrowserType.DocumentConverters;
                _sharePointBrowserWindow.SiteURL = sharePointSite;
                _sharePointBrowserWindow.CredentialCache = EventItem.CredentialCache;
                _sharePointBrowserWindow.ResultField = K2TxTSharePointConverter;

                // Open SharePoint Selector Dialog
                _sharePointBrowserWindow.OKClicked += new EventHandler(MyConverterOK);
                _sharePointBrowserWindow.CancelClicked += new EventHandler(MyConverterCancel);
                _sharePointBrowserWindow.ReturnSelectedObject = true;
                _sharePointBrowserWindow.ShowDialog();

                // After the dialog closes its credential cache is copied to the event item, so
                // later site calls use the same credentials.
                EventItem.CredentialCache = _sharePointBrowserWindow.CredentialCache;

                if (this._bWindowOK) {
                    // Only an OK click links the chosen converter; after Cancel the stored id and
                    // name stay as they were.
                    LinkSharePointConverter(_sharePointBrowserWindow.SelectedDocumentConverter);
                }

            } catch {
                // Any exception while building, showing or linking is reported as an invalid site
                // on the converter box.
                base.ShowK2Error(K2TxTSharePointConverter, SPSharedResources.errorInvalidSite);
            }
        }

        private void LinkSharePointConverter(K2SPDocumentConverter k2SPDocumentConverter) {
            // Save later writes the selected converter's ConverterId and Name from the dialog
            // again.
            EventItem.PublishingPageConverter.ConverterId = k2SPDocumentConverter.Id;
            EventItem.PublishingPageConverter.Name = k2SPDocumentConverter.Name;
        }

        #region Page Initializing
        private void InitializePage() {
            // Fixed help topic for this page.
            this.PageHelpIndex = "20013";
            // LoadData binds the fields before InitializeK2 sets up the text boxes and resources
            // are applied last.
            this.LoadData();
            this.InitializeK2();
            this.InitializeResources();
        }

        private void Bind() {
            K2TxTSharePointConverter.K2Field = EventItem.PublishingPageConverter.DisplayName;
            K2TxTConverterFileName.K2Field = EventItem.PublishingPageConverter.FileName;
        }

        private void LoadData() {
            this.Bind();

            // An empty Guid means no converter has been chosen yet, so the mode defaults apply.
            if (EventItem.PublishingPageConverter.ConverterId == System.Guid.Empty)
                InitializeWizardMode();
        }

        /// <summary>
        /// Function to initialize the K2 TextBox custom control.
        /// This function allows the control to have several 
        /// functionalities like: ShowBrowseForFile button, design time formating or IWizard services.
        /// </summary>
        private void InitializeK2() {
            // The converter box takes only ValueTypePart parts; the file name box is set up
            // without a part-type list.
            Type[] partTypes = { typeof(ValueTypePart) };

            Shared.AddContextService(this.K2TxTSharePointConverter, this.Wizard);
            Shared.SetK2TextboxProperties(this.K2TxTSharePointConverter, true, partTypes);

            Shared.AddContextService(this.K2TxTConverterFileName, this.Wizard);
            Shared.SetK2TextboxProperties(this.K2TxTConverterFileName, true);
            // Links the context browse button to the file name box.
            this.K2TxTConverterFileName.ContextBrowserButton = this.CMDK2CTXConverterFileName;
        }

        /// <summary>
        /// Contains all the default values that should be set for the specified wizard mode.
        /// </summary>
        private void InitializeWizardMode() {
            // Defaults apply only in Create mode and when the publishing server's site has at
            // least one part; the cast gives access to Count.
            if (this.Wizard.WizardMode == WizardModes.Create &&
                ((System.Collections.CollectionBase)this.EventItem.PublishingPageConverter.PublishingServer.SharePointSite.Parts).Count > 0) {

                SourceCode.Workflow.SharePoint.Common.Browser browser = new SourceCode.Workflow.SharePoint.Common.Browser(SharePointValidation.GetSharePointSite(EventItem.PublishingPageConverter.PublishingServer.SharePointSite, this.WizardDefinition.SharePointSite).DesignTimeValue);
                browser.CredCache = EventItem.CredentialCache;
                // Reads the converters from the site, using the event item's credential cache.
                K2SPDocumentConverter[] converters = browser.GetDocumentConverters();

                K2TxTSharePointConverter.K2Field = EventItem.PublishingPageConverter.DisplayName;

                // Store default values
                if (converters != null && converters.Length > 0) {
                    // The first converter becomes the default and its display name is shown as a
                    // single value part; when none come back the box keeps the stored DisplayName.
                    this._k2SPDocumentConverter = converters[0];
                    K2Field fieldConverter = new K2Field();
                    fieldConverter.Parts.Add(new ValueTypePart(this._k2SPDocumentConverter.DisplayName));
                    K2TxTSharePointConverter.K2Field = fieldConverter;
                }
            }
        }
        #endregion

        private bool Save() {
            // A selection from the browser dialog comes first; when neither it nor a Create-mode
            // default exists, the stored id and name are left unchanged.
            if (_sharePointBrowserWindow != null && _sharePointBrowserWindow.SelectedDocumentConverter != null) {
                EventItem.PublishingPageConverter.ConverterId = _sharePointBrowserWindow.SelectedDocumentConverter.ConverterId;
                EventItem.PublishingPageConverter.Name = _sharePointBrowserWindow.SelectedDocumentConverter.Name;
            }

            // In Create mode with a default converter loaded, this block runs only when there is
            // no browser selection. The default's id and name are then stored.
            else if (this.Wizard.WizardMode == WizardModes.Create && _k2SPDocumentConverter != null) {
                EventItem.PublishingPageConverter.ConverterId = _k2SPDocumentConverter.ConverterId;
                EventItem.PublishingPageConverter.Name = _k2SPDocumentConverter.Name;
            }

            // Site
            EventItem.PublishingPageConverter.DisplayName = this.K2TxTSharePointConverter.K2Field;

            // Page Filename
            EventItem.PublishingPageConverter.FileName = this.K2TxTConverterFileName.K2Field;

            // Always returns true; OnValidate and OnDeactivate ignore the result.
            return true;
        }
        #endregion

        #region Private members
        /// <summary>
        /// Kept after the dialog closes so Save can read its selection and Dispose can unhook and
        /// release it.
        /// </summary>
        private DialogWindow _sharePointBrowserWindow;
        /// <summary>
        /// Set by the dialog's OK and Cancel handlers and read after ShowDialog returns.
        /// </summary>
        private bool _bWindowOK;
        #endregion

    }//CLASS
}//Namespace
