/*
 * A wizard page that edits one create-folder item of a SharePoint list-item event: the site URL,
 * the list, the parent folder inside the list and the new folder's name. On activation InitScreen
 * loads resources, registers context services and window handles, and configures the textboxes.
 * PopulatePage then copies the current item into them, taking site, list and folder from the
 * event's last create-folder entry when the site URL is empty. Browse buttons validate the site or
 * list first, then open a SharePoint browser dialog that writes its choice into the target
 * textbox. Validation reports errors on the matching textbox, and deactivation writes the four
 * textbox fields back into the current item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Common;

namespace SourceCode.Workflow.Wizards.SharePoint.ListItems
{
    public partial class CreateFolderPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        /// <summary>
        /// Shared wizard data; its GlobalCredentialCache is used for connection tests,
        /// SharePointValidation and the browser dialog.
        /// </summary>
        private WizardData _wizardData;
        /// <summary>
        /// Fallback wizard, used by the PropertyWizard getter only while the base Wizard is null.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private ResManager _resMngr = null;
        private Window _controlParentWindow;
        /// <summary>
        /// Item being edited: set by PopulatePage and read by OnDeactivate, so the page must be
        /// activated before it is deactivated.
        /// </summary>
        private CreateFolderItem _currentCreateFolderItem;
        /// <summary>
        /// Holds the design-time site, list, folder and content-type fields that the validation
        /// methods read and update.
        /// </summary>
        private ListItemWizardDefinition _listItemWizardDefinition = null;
        private SharePointValidation _sharePointValidation = null;
        /// <summary>
        /// True while the last SharePointValidation was built without a host, which makes the
        /// getter rebuild it on the next access.
        /// </summary>
        private bool _isSPValidationHostNull = true;
        /// <summary>
        /// Dialog opened by GetSPSDetails; the cancel handler unsubscribes from it.
        /// </summary>
        private DialogWindow _browserDialog;
        /// <summary>
        /// Reset to false at the start of each GetSPSDetails and set by the cancel handler, so the
        /// browse buttons can tell a cancelled dialog from a completed one.
        /// </summary>
        private bool _browserDialogCanceled;

        #region Constructor
        /// <summary>
        /// The definition cast runs after the base constructor and relies on Event, which reads
        /// DataObject; a definition of another type leaves the field null.
        /// </summary>
        public CreateFolderPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();

            _wizardData = wizardData;
            _listItemWizardDefinition = (Event.WizardDefinition as ListItemWizardDefinition);
        }
        #endregion

        #region Properties
        /// <summary>
        /// When set, SetK2TextBoxHandles gives this window to every textbox instead of the host's
        /// window handle.
        /// </summary>
        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }

        public ListItemEvent Event
        {
            get { return DataObject as ListItemEvent; }
        }

        /// <summary>
        /// Unlike Event, this casts and dereferences directly, so a DataObject that is not a
        /// ListItemEvent throws instead of returning null.
        /// </summary>
        public ListItemEventItem EventItem
        {
            get { return (DataObject as ListItemEvent).EventItem; }
        }

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// Prefers the base Wizard on every read and caches it, falls back to the assigned value,
        /// and throws only when both are null.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                if (_propertyWizard == null && Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }
                if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }
                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }
        /// <summary>
        /// Created lazily on first access; Dispose releases and clears it, so an access after
        /// disposal builds a new instance.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListItems.Resources.Resource");
                }
                return _resMngr;
            }
        }
        public SharePointValidation SharePointValidation
        {
            get
            {
                // We need to recreate the web services and get permissions once we 
                // know the SmartBox host. For a list and column selection this is
                // only relevant if we have a SharePoint list and column field.            
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                    // Example: a first access without a host sets the flag and builds an instance;
                    // a later access with a host rebuilds it and clears the flag, after which the
                    // cached instance is reused.
                    _isSPValidationHostNull = (PropertyWizard.Host == null);
                    _sharePointValidation = new SharePointValidation(PropertyWizard.Host, DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set
            {
                // Assigning does not clear the flag, so an assigned instance is replaced on the
                // next read while the flag is still true.
                _sharePointValidation = value;
            }
        }
        #endregion

        #region Events
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Runs the same three setup steps that InitScreen repeats when the page is activated.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            InitializeResources();
            SetControlsPluginContext();
            SetK2TextBoxHandles();
        }

        protected override bool OnValidate()
        {
            // Check if we can continue..
            if (ValidatePage())
            {
                return true;
            }
            return false;
        }

        protected override bool OnActivate()
        {
            // Initializes the screen of the second page based on the information from the selected Event Item.
            InitScreen();
            return true;
        }
        /// <summary>
        /// Copies the four textbox fields back into the item PopulatePage loaded.
        /// </summary>
        protected override bool OnDeactivate()
        {
            _currentCreateFolderItem.SPSUrl = txtSiteURL.K2Field;
            _currentCreateFolderItem.ListName = txtSPList.K2Field;
            _currentCreateFolderItem.ListFolder = txtFolder.K2Field;
            _currentCreateFolderItem.FolderName = txtFolderName.K2Field;

            return true;
        }

        /// <summary>
        /// Each control is nulled after disposal, and the null checks let a repeated call skip
        /// controls already released; the resource manager reference is cleared whether or not
        /// disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose of properties / controls.
            if (disposing)
            {
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (txtSiteURL != null)
                {
                    txtSiteURL.Dispose();
                    txtSiteURL = null;
                }
                if (txtSPList != null)
                {
                    txtSPList.Dispose();
                    txtSPList = null;
                }
                if (txtFolder != null)
                {
                    txtFolder.Dispose();
                    txtFolder = null;
                }
                if (txtFolderName != null)
                {
                    txtFolderName.Dispose();
                    txtFolderName = null;
                }

            }
            _resMngr = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Control events

        /// <summary>
        /// Tests the site textbox's design-time value using the shared credential cache.
        /// </summary>
        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            WizardHelper.TestConnection(PropertyWizard, txtSiteURL.DesignTimeValue, _wizardData.GlobalCredentialCache);
        }
        /// <summary>
        /// The list browser opens only when the site validates; the design-time label is refreshed
        /// either way, because IsValidSite can update the stored design-time site.
        /// </summary>
        private void btnSPList_OnClick(object sender, EventArgs e)
        {
            if (IsValidSite(true))
            {
                GetSPSDetails(BrowserType.Lists, txtSPList);
                // If we didn't cancel the browser window, then hide the SPL error message.
                if (!_browserDialogCanceled)
                {
                    HideK2Error(txtSPList);
                }
            }
            InitializeDisignTimeValueLabel();
        }
        /// <summary>
        /// The folder browser needs a valid list, because it lists folders, excluding document
        /// sets, of the list returned by GetDocLib.
        /// </summary>
        private void btnFolder_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsValidList(true))
            {
                GetSPSDetails(BrowserType.FoldersExcludingDocumentSets, txtFolder);
                // If we didn't cancel the browser window, then hide the folder error message.
                if (!_browserDialogCanceled)
                {
                    HideK2Error(txtFolder);
                }
            }
            InitializeDisignTimeValueLabel();
        }

        /// <summary>
        /// Local copies of the four design-time fields go into the edit calls by ref. A list name
        /// takes precedence and edits site and list; otherwise a site alone is edited; if both are
        /// empty nothing is edited. Folder and content type are never passed on and are written
        /// back as they were read.
        /// </summary>
        private void txbDesignTimeValues_MouseUp(object sender, MouseButtonEventArgs e)
        {
            K2Field smartBoxUri = _listItemWizardDefinition.DesignTimeSiteURL;
            K2Field spList = _listItemWizardDefinition.DesignTimeListName;
            K2Field listFolder = _listItemWizardDefinition.DesignTimeListFolder;
            K2Field contentType = _listItemWizardDefinition.DesignTimeContentType;

            if (!_listItemWizardDefinition.DesignTimeListName.DesignTimeValue.Equals(""))
            {
                SharePointValidation.EditSharePointList(txtSiteURL, ref smartBoxUri, txtSPList, ref spList, BrowserType.Lists);
            }
            else if (!_listItemWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals(""))
            {
                SharePointValidation.EditSharePointSite(txtSiteURL, ref smartBoxUri);
            }
            _listItemWizardDefinition.DesignTimeSiteURL = smartBoxUri;
            _listItemWizardDefinition.DesignTimeListName = spList;
            _listItemWizardDefinition.DesignTimeListFolder = listFolder;
            _listItemWizardDefinition.DesignTimeContentType = contentType;
            InitializeDisignTimeValueLabel();
        }
        /// <summary>
        /// Unsubscribes itself, so the handler fires at most once for the dialog it was attached
        /// to.
        /// </summary>
        private void browserDialog_CancelClicked(object sender, EventArgs e)
        {
            _browserDialogCanceled = true;
            _browserDialog.CancelClicked -= new System.EventHandler(browserDialog_CancelClicked);
        }
        #endregion

        #region Methods

        // Sets each controls window handle for modal window calls.
        private void SetK2TextBoxHandles()
        {
            // The host handle is used only when no parent window was set; if the host is also
            // null, the textboxes get no parent.
            if (ControlParentWindow == null)
            {
                if (PropertyWizard.Host != null)
                {
                    IntPtr windowHandle = PropertyWizard.Host.WindowHandle;

                    txtSiteURL.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtSPList.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtFolder.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtFolderName.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
            else
            {
                txtSiteURL.ParentWindow = ControlParentWindow;
                txtSPList.ParentWindow = ControlParentWindow;
                txtFolder.ParentWindow = ControlParentWindow;
                txtFolderName.ParentWindow = ControlParentWindow;
            }
        }

        /// <summary>
        /// Only the site URL textbox is registered with the SharePointURL type; the other three use
        /// the default registration.
        /// </summary>
        private void SetControlsPluginContext()
        {
            if (PropertyWizard != null)
            {
                Shared.AddContextService(this.txtSiteURL, this.PropertyWizard, typeof(SharePointURL));
                Shared.AddContextService(this.txtSPList, this.PropertyWizard);
                Shared.AddContextService(this.txtFolder, this.PropertyWizard);
                Shared.AddContextService(this.txtFolderName, this.PropertyWizard);
            }
        }

        /// <summary>
        /// Decides whether a field part may be added to the site URL textbox; the validator is
        /// created for this one check and disposed afterwards.
        /// </summary>
        private bool txtSiteURL_AddingFieldPart(object sender, K2FieldPart part)
        {
            using (SharePointValidation validation = new SharePointValidation())
            {
                return validation.IsValidSiteURLFieldPart(part);
            }
        }

        internal void PopulatePage()
        {
            // The item comes from the definition's CurrentItem; OnDeactivate later writes into
            // this same object.
            _currentCreateFolderItem = _listItemWizardDefinition.CurrentItem as CreateFolderItem;

            txtSiteURL.K2Field = _currentCreateFolderItem.SPSUrl;
            txtSPList.K2Field = _currentCreateFolderItem.ListName;
            txtFolder.K2Field = _currentCreateFolderItem.ListFolder;
            txtFolderName.K2Field = _currentCreateFolderItem.FolderName;

            // Example: with an empty site URL and three existing entries, site, list and folder
            // come from index 2; the folder name is left as loaded, and an empty collection leaves
            // the fields empty.
            if (txtSiteURL.IsEmpty)
            {
                if (!EventItem.CreateFolderColl.Count.Equals(0))
                {
                    txtSiteURL.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].SPSUrl;
                    txtSPList.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].ListName;
                    txtFolder.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].ListFolder;
                }
            }
        }

        // Wrapper method that encompasses all initialization screen code..
        internal void InitScreen()
        {
            // Setup runs before PopulatePage so the textboxes have context, handles and browser
            // buttons before fields are assigned.
            PageHelpIndex = "15025";
            InitializeResources();
            SetControlsPluginContext();
            SetK2TextBoxHandles();
            InitControls();

            // Initialize controls..
            PopulatePage();
            InitializeDisignTimeValueLabel();
        }

        // Sets up the property wizard controls..
        internal void InitControls()
        {
            // Each textbox is paired with its context browser button; the folder textbox is the
            // only one configured with false.
            Shared.SetK2TextboxProperties(this.txtSiteURL, true);
            this.txtSiteURL.ContextBrowserButton = this.btnCtxSiteUrl;

            Shared.SetK2TextboxProperties(this.txtSPList, true);
            this.txtSPList.ContextBrowserButton = this.btnCtxSPList;

            Shared.SetK2TextboxProperties(this.txtFolder, false);
            this.txtFolder.ContextBrowserButton = this.btnCtxFolder;

            Shared.SetK2TextboxProperties(this.txtFolderName, true);
            this.txtFolderName.ContextBrowserButton = this.btnCtxFolderName;
        }

        /// <summary>
        /// The label starts empty and disabled, and is enabled, underlined and filled with the
        /// shared text only when a design-time site or list value is non-empty.
        /// </summary>
        private void InitializeDisignTimeValueLabel()
        {
            lblSetupDesignTimeValues.Text = "";
            lblSetupDesignTimeValues.IsEnabled = false;
            if (!_listItemWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals("") ||
                !_listItemWizardDefinition.DesignTimeListName.DesignTimeValue.Equals(""))
            {
                lblSetupDesignTimeValues.IsEnabled = true;
                lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
                lblSetupDesignTimeValues.Text = SourceCode.Workflow.Wizards.SharePoint.SPSharedResources.labelSetupDesignTimeValues;
                lblSetupDesignTimeValues.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Both checks always run, so a bad folder name is flagged even when the site or list
        /// fails; the page is valid only when both pass.
        /// </summary>
        private bool ValidatePage()
        {
            bool isValidated = false;
            bool isListFolderNameValid = true;

            isValidated = IsValidListFolder(true);
            isListFolderNameValid = SharePointValidation.EvaluateDesignTimeSharePointFolder(txtFolderName);
            if (!isListFolderNameValid)
            {
                // The message includes the folder name's design-time value.
                ShowK2Error(txtFolderName, String.Format(Resources.Resource.errorInvalidFolderName, txtFolderName.DesignTimeValue));
            }

            return (isValidated && isListFolderNameValid);
        }

        // Loads property wizard resources into controls..
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }

        internal void GetSPSDetails(BrowserType returnType, K2TextBox resultField)
        {
            // Cleared first so a cancel from an earlier dialog does not carry over to this one.
            _browserDialogCanceled = false;
            try
            {
                _browserDialog = new DialogWindow(PropertyWizard.Host);

                _browserDialog.Type = returnType;

                _browserDialog.SiteURL = GetSiteUrl();

                _browserDialog.CredentialCache = WizardData.GlobalCredentialCache;
                _browserDialog.ResultField = resultField;
                _browserDialog.ViewHidden = false;
                _browserDialog.ReturnSelectedObject = true;
                // Content-type and folder browsers work inside a list, so they get the list's
                // design-time value as their parent; the other browser types get IncludeObjects
                // instead.
                if (returnType.Equals(SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.ContentTypes) ||
                   returnType.Equals(SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.Folders) ||
                   returnType.Equals(SourceCode.Workflow.Wizards.SharePoint.Browser.BrowserType.FoldersExcludingDocumentSets))
                {
                    _browserDialog.ParentValue = GetDocLib().DesignTimeValue;
                }
                else
                {
                    _browserDialog.IncludeObjects = true;
                }
                _browserDialog.CancelClicked += new System.EventHandler(browserDialog_CancelClicked);  // Make sure we catch the event so we don't display the popup error message briefly in MainPage.
                _browserDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception while building or showing the dialog is shown as an error on the
                // textbox that would have received the result.
                ShowK2Error(resultField, ex.Message);
            }
            finally
            {
                // The dialog is disposed whether it closed normally, was cancelled or failed.
                _browserDialog.Dispose();
            }
        }

        /// <summary>
        /// Despite its name, this evaluates only the site and list, exactly as IsValidList does;
        /// the folder textbox is not checked here.
        /// </summary>
        internal bool IsValidListFolder(bool isRequired)
        {
            K2Field smartBoxUri = _listItemWizardDefinition.DesignTimeSiteURL;
            K2Field listName = _listItemWizardDefinition.DesignTimeListName;
            List<SharePointValidation.SharePointEvaluationError> errors = new List<SharePointValidation.SharePointEvaluationError>();

            if (SharePointValidation.EvaluateDesignTimeSharePointList(txtSiteURL, ref smartBoxUri, txtSPList, ref listName, isRequired, BrowserType.Lists, out errors) != ModalWindowButtonTypes.OK)
            {
                // A non-OK result with an empty error list falls through and returns true, storing
                // the returned fields as if the check had passed.
                if (!errors.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError error in errors)
                    {
                        // Each error is routed to the site or list textbox by its type; errors of
                        // any other type are not shown.
                        switch (error.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                ShowK2Error(txtSiteURL, error.ErrorMessage);
                                break;
                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                ShowK2Error(txtSPList, error.ErrorMessage);
                                break;
                        }
                    }
                    return false;
                }
            }
            // On success the possibly adjusted site and list fields replace the stored design-time
            // values, which later browse and label calls read.
            _listItemWizardDefinition.DesignTimeSiteURL = smartBoxUri;
            _listItemWizardDefinition.DesignTimeListName = listName;
            return true;
        }
        /// <summary>
        /// On failure the message comes from the validator's ErrorMessage rather than an error
        /// list, and the stored site value is left unchanged.
        /// </summary>
        internal bool IsValidSite(bool isRequired)
        {
            K2Field smartBoxUri = _listItemWizardDefinition.DesignTimeSiteURL;
            if (SharePointValidation.EvaluateDesignTimeSharePointSite(txtSiteURL, ref smartBoxUri, isRequired) != ModalWindowButtonTypes.OK)
            {
                ShowK2Error(txtSiteURL, SharePointValidation.ErrorMessage);
                return false;
            }
            _listItemWizardDefinition.DesignTimeSiteURL = smartBoxUri;
            return true;
        }
        internal bool IsValidList(bool isRequired)
        {
            K2Field smartBoxUri = _listItemWizardDefinition.DesignTimeSiteURL;
            K2Field listName = _listItemWizardDefinition.DesignTimeListName;
            List<SharePointValidation.SharePointEvaluationError> errors = new List<SharePointValidation.SharePointEvaluationError>();

            // Same evaluation and error routing as IsValidListFolder; the list browser button
            // relies on this before opening the folder browser.
            if (SharePointValidation.EvaluateDesignTimeSharePointList(txtSiteURL, ref smartBoxUri, txtSPList, ref listName, isRequired, BrowserType.Lists, out errors) != ModalWindowButtonTypes.OK)
            {
                if (!errors.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError error in errors)
                    {
                        switch (error.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                ShowK2Error(txtSiteURL, error.ErrorMessage);
                                break;
                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                ShowK2Error(txtSPList, error.ErrorMessage);
                                break;
                        }
                    }
                    return false;
                }
            }
            _listItemWizardDefinition.DesignTimeSiteURL = smartBoxUri;
            _listItemWizardDefinition.DesignTimeListName = listName;
            return true;
        }

        /// <summary>
        /// Resolves the effective site from the textbox and the stored design-time site;
        /// GetSPSDetails uses it as the browser's starting site.
        /// </summary>
        internal K2Field GetSiteUrl()
        {
            return SharePointValidation.GetSharePointSite(this.txtSiteURL, _listItemWizardDefinition.DesignTimeSiteURL);
        }

        /// <summary>
        /// Resolves the effective list from the textbox and the stored design-time list;
        /// GetSPSDetails uses its design-time value as the browser's parent.
        /// </summary>
        internal K2Field GetDocLib()
        {
            return SharePointValidation.GetSharePointList(this.txtSPList, _listItemWizardDefinition.DesignTimeListName);
        }
        #endregion

    }
}
