/*
 * Edits one folder-creation or document-set-creation item of a SharePoint document event, and
 * switches its layout and stored fields by the wizard definition's selected action. On each
 * activation, InitScreen copies the selected action into _state and wires localization, context
 * services and parent windows into the text boxes. It then loads the current item's values into
 * the boxes and shows only the rows that action needs. Browse buttons first validate the site or
 * library, then open a modal browser dialog that writes its choice into a text box. Validation
 * checks the site, library and content type through SharePointValidation and writes the resolved
 * design-time values back into the definition, and deactivation copies the box values back into
 * the current item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Common.SharePoint;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    /// <summary>
    /// Interaction logic for CreateFolderPage.xaml
    /// </summary>
    public partial class CreateFolderPage : WizardPage
    {
        #region Fileds
        /// <summary>
        /// The action this page is laid out for, refreshed from SelectedAction in InitScreen;
        /// PopulatePage, ToggleControls, SetBarDetails, ValidatePage and OnDeactivate all switch on
        /// it, and for any value other than the two create actions those switches do nothing.
        /// </summary>
        private Document.ActionTypes _state;
        private WizardData _wizardData;
        private PropertyWizard _propertyWizard;
        private ResManager _resMngr;
        private Window _controlParentWindow;
        /// <summary>
        /// Set only in PopulatePage's CreateFolder branch; OnDeactivate writes the box values back
        /// into it when _state is CreateFolder.
        /// </summary>
        private CreateFolderItem _currentCreateFolderItem;
        /// <summary>
        /// Set only in PopulatePage's CreateDocumentSet branch; its content type ID parts are also
        /// replaced by PopulatePage's fallback and by GetSPSDetails when the browser returns a
        /// content type.
        /// </summary>
        private CreateDocSetItem _currentCreateDocSetItem;
        /// <summary>
        /// Cast once in the constructor with "as", so it is null if the event's wizard definition
        /// is of another type.
        /// </summary>
        private DocumentWizardDefinition _documentWizardDefinition;
        private SharePointValidation _sharePointValidation;
        /// <summary>
        /// Holds the browser dialog only while GetSPSDetails runs; it is disposed in that method's
        /// finally block.
        /// </summary>
        private DialogWindow _browserDialog;
        /// <summary>
        /// Reset to false before each dialog and set true by browserDialog_CancelClicked, so the
        /// browse handlers read it after GetSPSDetails returns to decide whether to clear an error.
        /// </summary>
        private bool _browserDialogCanceled;
        /// <summary>
        /// Starts true so the first read of SharePointValidation builds an instance; while the host
        /// stays null, each read rebuilds it, so a host that becomes available later is picked up.
        /// </summary>
        private bool _isSPValidationHostNull = true;
        #endregion

        #region Constructors
        /// <summary>
        /// The base constructor stores obj as DataObject, which Event reads; that is why the
        /// definition can be taken from Event right after InitializeComponent.
        /// </summary>
        public CreateFolderPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            _wizardData = wizardData;
            _documentWizardDefinition = Event.WizardDefinition as DocumentWizardDefinition;
        }
        #endregion

        #region Properties
        public Window ControlParentWindow
        {
            get { return _controlParentWindow; }
            set { _controlParentWindow = value; }
        }
        public DocumentEvent Event
        {
            // Null when DataObject is not a DocumentEvent, because of the "as" cast.
            get { return this.DataObject as DocumentEvent; }
        }
        public DocumentEventItem EventItem
        {
            // No null guard: if DataObject is not a DocumentEvent, the cast yields null and
            // reading EventItem throws NullReferenceException.
            get { return (this.DataObject as DocumentEvent).EventItem; }
        }
        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }
        public PropertyWizard PropertyWizard
        {
            // Whenever the page's Wizard is present it replaces the stored value, so a value
            // assigned through the setter is used only while Wizard is null; if both are null the
            // getter throws.
            get
            {
                if (_propertyWizard == null && this.Wizard == null)
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                if (this.Wizard != null)
                    _propertyWizard = this.Wizard;
                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }
        public ResManager ResMngr
        {
            get
            {
                // Created lazily on first use; Dispose disposes it and sets the field to null, so
                // a later read would create a new one.
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                return _resMngr;
            }
        }
        public SharePointValidation SharePointValidation
        {
            get
            {
                // Example: the first read runs with Host null, so the flag stays true and the next
                // read builds again; once a read sees a non-null Host, the flag turns false and
                // that instance is cached.
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                    _isSPValidationHostNull = PropertyWizard.Host == null;
                    _sharePointValidation = new SharePointValidation(PropertyWizard.Host, this.DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }
        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Runs localization, then context services, then window handles; InitScreen repeats the
        /// same three steps on each activation.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            #region Localization
            InitializeResources();
            #endregion

            #region Set Property Wizard Context Services
            SetControlsPluginContext();
            #endregion

            #region Setting Handles
            SetK2TextBoxHandles();
            #endregion
        }

        /// <summary>
        /// The page is accepted only when ValidatePage succeeds; ValidatePage also shows the errors
        /// on the failing boxes.
        /// </summary>
        protected override bool OnValidate()
        {
            if (ValidatePage()) return true;
            return false;
        }

        /// <summary>
        /// Always returns true; the page is rebuilt from the definition on each activation.
        /// </summary>
        protected override bool OnActivate()
        {
            InitScreen();

            return true;
        }

        /// <summary>
        /// Copies the box values back into the current item of the active action, relying on
        /// PopulatePage having set that item for the same _state; other states copy nothing, and it
        /// always returns true, so leaving the page is never blocked here.
        /// </summary>
        protected override bool OnDeactivate()
        {
            switch (_state)
            {
                case Document.ActionTypes.CreateFolder:
                    _currentCreateFolderItem.SPSUrl = txtSiteURL.K2Field;
                    _currentCreateFolderItem.DocumentLibrary = txtDocLib.K2Field;
                    _currentCreateFolderItem.DocLibFolder = txtFolder.K2Field;
                    _currentCreateFolderItem.FolderName = txtFolderName.K2Field;
                    break;

                case Document.ActionTypes.CreateDocumentSet:
                    _currentCreateDocSetItem.SPSUrl = txtSiteURL.K2Field;
                    _currentCreateDocSetItem.DocumentLibrary = txtDocLib.K2Field;
                    _currentCreateDocSetItem.DocLibFolder = txtFolder.K2Field;
                    _currentCreateDocSetItem.DocSetContentType = txtDSContentType.K2Field;
                    _currentCreateDocSetItem.DocSetName = txtDocSetName.K2Field;
                    _currentCreateDocSetItem.DocSetDescription = txtDocSetDescription.K2Field;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Each text box is disposed and its field set to null, so a repeated call skips it;
        /// _resMngr is nulled even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_resMngr != null)
                    _resMngr.Dispose();

                if (txtSiteURL != null)
                {
                    txtSiteURL.Dispose(); txtSiteURL = null;
                }
                if (txtDocLib != null)
                {
                    txtDocLib.Dispose(); txtDocLib = null;
                }
                if (txtFolder != null)
                {
                    txtFolder.Dispose(); txtFolder = null;
                }
                if (txtFolderName != null)
                {
                    txtFolderName.Dispose(); txtFolderName = null;
                }
                if (txtDSContentType != null)
                {
                    txtDSContentType.Dispose(); txtDSContentType = null;
                }
                if (txtDocSetName != null)
                {
                    txtDocSetName.Dispose(); txtDocSetName = null;
                }
                if (txtDocSetDescription != null)
                {
                    txtDocSetDescription.Dispose(); txtDocSetDescription = null;
                }
            }
            _resMngr = null;
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            #region Test SharePoint Connection
            // Tests the site box's design-time value with the credential cache shared across the
            // wizard.
            WizardHelper.TestConnection(PropertyWizard,
                                        txtSiteURL.DesignTimeValue,
                                        _wizardData.GlobalCredentialCache);
            #endregion
        }

        private void btnDocLib_OnClick(object sender, EventArgs e)
        {
            // The library browser opens only when the site validates; when it does not,
            // IsValidSite has already shown the error on the site box.
            if (IsValidSite(true))
            {
                GetSPSDetails(BrowserType.DocumentLibraries, txtDocLib);
                // False means the dialog closed without the cancel handler running.
                if (_browserDialogCanceled == false)
                {
                    this.HideK2Error(txtFolder);
                }
            }
            // Runs whether or not the site validated, because IsValidSite may already have stored
            // a resolved site URL that the label depends on.
            InitializeDisignTimeValueLabel();
        }

        private void btnFolder_OnClick(object sender, RoutedEventArgs e)
        {
            // Needs both site and library to validate, since the folder browser lists folders
            // inside the chosen library.
            if (IsValidList(true))
            {
                // For the two actions this page handles, document-set folders are excluded from
                // the list; any other action gets the plain folder list.
                if (_documentWizardDefinition.SelectedAction == Document.ActionTypes.CreateDocumentSet
                    || _documentWizardDefinition.SelectedAction == Document.ActionTypes.CreateFolder)
                   GetSPSDetails(BrowserType.FoldersExcludingDocumentSets, txtFolder);
                else
                    GetSPSDetails(BrowserType.Folders, txtFolder);

                if (_browserDialogCanceled == false)
                {
                    this.HideK2Error(txtFolder);
                }
            }
            InitializeDisignTimeValueLabel();
        }

        private void btnDSContentType_OnClick(object sender, RoutedEventArgs e)
        {
            // The content type browser lists document sets within the library; GetSPSDetails then
            // stores the chosen content type's ID in the document-set item.
            if (IsValidList(true))
            {
                GetSPSDetails(BrowserType.DocumentSets, txtDSContentType);
                if (_browserDialogCanceled == false)
                {
                    this.HideK2Error(txtFolder);
                }
            }
            InitializeDisignTimeValueLabel();
        }

        /// <summary>
        /// Opens the editor for the deepest level that has a design-time value: content type first,
        /// then library, then site. For example, an empty content type with a non-empty library
        /// value opens EditSharePointList; if all three are empty, no editor opens and the four
        /// values are written back unchanged.
        /// </summary>
        private void txbDesignTimeValues_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            #region Open New Design Time Value Editor

            // Copied into locals because the editors take them by ref; folder is never passed to
            // an editor and is written back as read.
            K2Field siteUrl = _documentWizardDefinition.DesignTimeSiteURL;
            K2Field doclib = _documentWizardDefinition.DesignTimeDocLib;
            K2Field dsCType = _documentWizardDefinition.DesignTimeContentType;
            K2Field folder = _documentWizardDefinition.DesignTimeDocLibFolder;

            if (!_documentWizardDefinition.DesignTimeContentType.DesignTimeValue.Equals(""))
                SharePointValidation.EditSharePointContentType(txtSiteURL, ref siteUrl, txtDocLib, ref doclib, txtDSContentType, ref dsCType, true, BrowserType.DocumentLibraries, BrowserType.DocumentSets);
            else if (!_documentWizardDefinition.DesignTimeDocLib.DesignTimeValue.Equals(""))
                SharePointValidation.EditSharePointList(txtSiteURL, ref siteUrl, txtDocLib, ref doclib, BrowserType.DocumentLibraries);
            else if (!_documentWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals(""))
                SharePointValidation.EditSharePointSite(txtSiteURL, ref siteUrl);
            
            // The ref arguments may now hold replaced field instances, so all four are stored back
            // before the label is refreshed from them.
            _documentWizardDefinition.DesignTimeSiteURL = siteUrl;
            _documentWizardDefinition.DesignTimeDocLib = doclib;
            _documentWizardDefinition.DesignTimeContentType = dsCType;
            _documentWizardDefinition.DesignTimeDocLibFolder = folder;

            InitializeDisignTimeValueLabel();

            #endregion
        }

        /// <summary>
        /// The handler unsubscribes itself so the dialog no longer refers to it; the flag is read
        /// by the browse handlers after the dialog closes.
        /// </summary>
        private void browserDialog_CancelClicked(object sender, EventArgs e)
        {
            _browserDialogCanceled = true;
            _browserDialog.CancelClicked -= new EventHandler(browserDialog_CancelClicked);
        }

        #endregion

        #region Methods
        /// <summary>
        /// With no ControlParentWindow the page is treated as plugin-hosted and each box gets the
        /// host's native window handle, and nothing is set when the host is also null; otherwise
        /// each box gets the WPF parent window.
        /// </summary>
        private void SetK2TextBoxHandles()
        {
            if (ControlParentWindow == null) // Plugin Host
            {
                if (PropertyWizard.Host != null)
                {
                    IntPtr handle = this.PropertyWizard.Host.WindowHandle;

                    txtSiteURL.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtDocLib.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtFolder.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtFolderName.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtDSContentType.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtDocSetName.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                    txtDocSetDescription.ParentWindowHandle = PropertyWizard.Host.WindowHandle;
                }
            }
            else // Forms Host
            {
                txtSiteURL.ParentWindow = ControlParentWindow;
                txtDocLib.ParentWindow = ControlParentWindow;
                txtFolder.ParentWindow = ControlParentWindow;
                txtFolderName.ParentWindow = ControlParentWindow;
                txtDSContentType.ParentWindow = ControlParentWindow;
                txtDocSetName.ParentWindow = ControlParentWindow;
                txtDocSetDescription.ParentWindow = ControlParentWindow;
            }
        }

        /// <summary>
        /// Registers a context service on every box through the property wizard; only the site box
        /// is given the SharePointURL type.
        /// </summary>
        private void SetControlsPluginContext()
        {
            if (this.PropertyWizard != null)
            {
                Shared.AddContextService(txtSiteURL, PropertyWizard, typeof(SharePointURL));
                Shared.AddContextService(txtDocLib, PropertyWizard);
                Shared.AddContextService(txtFolder, PropertyWizard);
                Shared.AddContextService(txtFolderName, PropertyWizard);
                Shared.AddContextService(txtDSContentType, PropertyWizard);
                Shared.AddContextService(txtDocSetName, PropertyWizard);
                Shared.AddContextService(txtDocSetDescription, PropertyWizard);
            }
        }

        #region Pages

        /// <summary>
        /// Loads the current item into the boxes. When that item's site URL is empty and the event
        /// already holds items of the same kind, site, library and folder are taken from the last
        /// one, so a new item starts at the same location; names and description are not copied.
        /// </summary>
        internal void PopulatePage()
        {


            switch (_state)
            {
                case Document.ActionTypes.CreateFolder:
                    _currentCreateFolderItem = _documentWizardDefinition.CurrentItem as CreateFolderItem;
                    txtSiteURL.K2Field = _currentCreateFolderItem.SPSUrl;
                    txtDocLib.K2Field = _currentCreateFolderItem.DocumentLibrary;
                    txtFolder.K2Field = _currentCreateFolderItem.DocLibFolder;
                    txtFolderName.K2Field = _currentCreateFolderItem.FolderName;

                    // The count check keeps Count - 1 from being -1; with three earlier items,
                    // index 2 is used.
                    if (txtSiteURL.IsEmpty && !EventItem.CreateFolderColl.Count.Equals(0))
                    {
                        txtSiteURL.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].SPSUrl;
                        txtDocLib.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].DocumentLibrary;
                        txtFolder.K2Field = EventItem.CreateFolderColl[EventItem.CreateFolderColl.Count - 1].DocLibFolder;
                    }
                    break;

                case Document.ActionTypes.CreateDocumentSet:
                    _currentCreateDocSetItem = _documentWizardDefinition.CurrentItem as CreateDocSetItem;
                    txtSiteURL.K2Field = _currentCreateDocSetItem.SPSUrl;
                    txtDocLib.K2Field = _currentCreateDocSetItem.DocumentLibrary;
                    txtFolder.K2Field = _currentCreateDocSetItem.DocLibFolder;
                    txtDSContentType.K2Field = _currentCreateDocSetItem.DocSetContentType;
                    txtDocSetName.K2Field = _currentCreateDocSetItem.DocSetName;
                    txtDocSetDescription.K2Field = _currentCreateDocSetItem.DocSetDescription;

                    // Same fallback as for folders, with the content type text and its ID parts
                    // also taken from the last document-set item.
                    if (txtSiteURL.IsEmpty)
                    {
                        if (!EventItem.CreateDocSetColl.Count.Equals(0))
                        {
                            txtSiteURL.K2Field = EventItem.CreateDocSetColl[EventItem.CreateDocSetColl.Count - 1].SPSUrl;
                            txtDocLib.K2Field = EventItem.CreateDocSetColl[EventItem.CreateDocSetColl.Count - 1].DocumentLibrary;
                            txtFolder.K2Field = EventItem.CreateDocSetColl[EventItem.CreateDocSetColl.Count - 1].DocLibFolder;
                            txtDSContentType.K2Field = EventItem.CreateDocSetColl[EventItem.CreateDocSetColl.Count - 1].DocSetContentType;

                            // The ID parts are cleared before the copy so the item's content type
                            // ID matches the copied content type text exactly instead of being
                            // appended to.
                            _currentCreateDocSetItem.DocSetContentTypeId.Parts.Clear();
                            _currentCreateDocSetItem.DocSetContentTypeId.Parts.AddRange(EventItem.CreateDocSetColl[EventItem.CreateDocSetColl.Count - 1].DocSetContentTypeId.Parts.ToArray());
                        }
                    }
                    break;

            }
        }

        internal void InitScreen()
        {
            // _state must be updated first, because every later step switches on it.
            if (!_state.Equals(_documentWizardDefinition.SelectedAction))
                _state = _documentWizardDefinition.SelectedAction;

            switch (_state)
            {
                case Document.ActionTypes.CreateFolder:
                    // Each of the two actions gets its own help index; any other action leaves
                    // PageHelpIndex as it was.
                    this.PageHelpIndex = "16045";
                    break;

                case Document.ActionTypes.CreateDocumentSet:
                    this.PageHelpIndex = "16046";
                    break;

            }

            // Controls are configured by InitControls before PopulatePage assigns their values,
            // and ToggleControls then shows the rows for the action.
            InitializeResources();

            SetControlsPluginContext();

            SetK2TextBoxHandles();

            InitControls();

            PopulatePage();

            ToggleControls();

            InitializeDisignTimeValueLabel();

            SetBarDetails();
        }

        /// <summary>
        /// Sets the title and info bars from resource strings for the active action; any other
        /// state leaves them unchanged.
        /// </summary>
        internal void SetBarDetails()
        {
            switch (_state)
            {
                case Document.ActionTypes.CreateFolder:
                    this.TitleBarContent = global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_CreateFolder_CreateFolder;
                    this.InfoBarContent = global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_CreateFolder_CreateFolder;

                    break;

                case Document.ActionTypes.CreateDocumentSet:
                    this.TitleBarContent = global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.TitleBar_CreateFolder_CreateDocSet;
                    this.InfoBarContent = global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.InfoBarDesc_CreateFolder_CreateDocSet;

                    break;
            }
        }

        #endregion

        #region Controls
        /// <summary>
        /// Pairs each box with its context browser button; the second argument to
        /// SetK2TextboxProperties is true for site, library, folder name, content type and document
        /// set name, and false for folder and description.
        /// </summary>
        internal void InitControls()
        {
            #region Textboxes
            Shared.SetK2TextboxProperties(txtSiteURL, true);
            txtSiteURL.ContextBrowserButton = btnCtxSiteUrl;

            Shared.SetK2TextboxProperties(txtDocLib, true);
            txtDocLib.ContextBrowserButton = btnCtxDocumentLibrary;

            Shared.SetK2TextboxProperties(txtFolder, false);
            txtFolder.ContextBrowserButton = btnCtxFolder;

            Shared.SetK2TextboxProperties(txtFolderName, true);
            txtFolderName.ContextBrowserButton = btnCtxFolderName;

            Shared.SetK2TextboxProperties(txtDSContentType, true);
            txtDSContentType.ContextBrowserButton = btnCtxDSContentType;

            Shared.SetK2TextboxProperties(txtDocSetName, true);
            txtDocSetName.ContextBrowserButton = btnCtxDocSetName;

            Shared.SetK2TextboxProperties(txtDocSetDescription, false);
            txtDocSetDescription.ContextBrowserButton = btnCtxDocSetDesciption;
            #endregion

        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the space of the hidden rows in the WPF layout; the
        /// site, library and folder rows are shown for both actions and are not touched here.
        /// </summary>
        internal void ToggleControls()
        {
            switch (_state)
            {
                case Document.ActionTypes.CreateFolder:
                    this.txbFolderName.Visibility = System.Windows.Visibility.Visible;
                    this.txtFolderName.Visibility = System.Windows.Visibility.Visible;
                    this.btnCtxFolderName.Visibility = System.Windows.Visibility.Visible;
                    this.txbDSContentType.Visibility = System.Windows.Visibility.Hidden;
                    this.txtDSContentType.Visibility = System.Windows.Visibility.Hidden;
                    this.btnCtxDSContentType.Visibility = System.Windows.Visibility.Hidden;
                    this.btnDSContentType.Visibility = System.Windows.Visibility.Hidden;
                    this.txbDocSetName.Visibility = System.Windows.Visibility.Hidden;
                    this.txtDocSetName.Visibility = System.Windows.Visibility.Hidden;
                    this.btnCtxDocSetName.Visibility = System.Windows.Visibility.Hidden;
                    this.txbDocSetDescription.Visibility = System.Windows.Visibility.Hidden;
                    this.txtDocSetDescription.Visibility = System.Windows.Visibility.Hidden;
                    this.btnCtxDocSetDesciption.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case Document.ActionTypes.CreateDocumentSet:
                    this.txbFolderName.Visibility = System.Windows.Visibility.Hidden;
                    this.txtFolderName.Visibility = System.Windows.Visibility.Hidden;
                    this.btnCtxFolderName.Visibility = System.Windows.Visibility.Hidden;
                    this.txbDSContentType.Visibility = System.Windows.Visibility.Visible;
                    this.txtDSContentType.Visibility = System.Windows.Visibility.Visible;
                    this.btnCtxDSContentType.Visibility = System.Windows.Visibility.Visible;
                    this.btnDSContentType.Visibility = System.Windows.Visibility.Visible;
                    this.txbDocSetName.Visibility = System.Windows.Visibility.Visible;
                    this.txtDocSetName.Visibility = System.Windows.Visibility.Visible;
                    this.btnCtxDocSetName.Visibility = System.Windows.Visibility.Visible;
                    this.txbDocSetDescription.Visibility = System.Windows.Visibility.Visible;
                    this.txtDocSetDescription.Visibility = System.Windows.Visibility.Visible;
                    this.btnCtxDocSetDesciption.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }


        /// <summary>
        /// The label is first cleared and disabled, then enabled, underlined and given text only
        /// when the site, library or content type design-time value is non-empty; the folder value
        /// is not considered.
        /// </summary>
        private void InitializeDisignTimeValueLabel()
        {
            lblSetupDesignTimeValues.Text = "";
            lblSetupDesignTimeValues.IsEnabled = false;
            if (!_documentWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals("") ||
                !_documentWizardDefinition.DesignTimeDocLib.DesignTimeValue.Equals("") ||
                !_documentWizardDefinition.DesignTimeContentType.DesignTimeValue.Equals(""))
            {
                lblSetupDesignTimeValues.IsEnabled = true;
                lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
                lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
                lblSetupDesignTimeValues.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Both checks run even when the first fails, so errors on the location boxes and the name
        /// box show together. Document set names go through the same folder-name check. Any state
        /// other than the two actions returns false, because isValid starts false.
        /// </summary>
        private bool ValidatePage()
        {
            bool isValid = false;
            bool isFolderNameValid = true;
            if (_state == Document.ActionTypes.CreateFolder)
            {
                isValid = IsValidListFolder(true);

                isFolderNameValid = SharePointValidation.EvaluateDesignTimeSharePointFolder(txtFolderName);
                if (!isFolderNameValid)
                {
                    this.ShowK2Error(txtFolderName, string.Format(global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.errorInvalidFolderName, txtFolderName.DesignTimeValue));
                }
            }
            else if (_state == Document.ActionTypes.CreateDocumentSet)
            {
                isValid = IsValidContentType(true);

                isFolderNameValid = SharePointValidation.EvaluateDesignTimeSharePointFolder(txtDocSetName);
                if (!isFolderNameValid)
                {
                    this.ShowK2Error(txtDocSetName, string.Format(global::SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource.errorInvalidFolderName, txtDocSetName.DesignTimeValue));
                }
            }
            return (isValid && isFolderNameValid);
        }
        #endregion

        #region General Methods
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }
        #endregion

        /// <summary>
        /// Opens a modal browser for the requested kind, rooted at the site resolved from the box
        /// or the stored design-time value. Folder, content type and document set kinds also
        /// receive the library as the parent value; other kinds include objects instead. Any
        /// exception is shown as an error on the result box.
        /// </summary>
        internal void GetSPSDetails(BrowserType returnType, K2TextBox resultField)
        {
            try
            {
                // Reset before each dialog so a cancel from an earlier dialog does not carry over.
                _browserDialogCanceled = false;
                _browserDialog = new DialogWindow(this.PropertyWizard.Host);
                _browserDialog.Type = returnType;
                _browserDialog.SiteURL = GetSiteUrl();
                _browserDialog.CredentialCache = WizardData.GlobalCredentialCache;
                _browserDialog.ResultField = resultField;
                _browserDialog.ViewHidden = false;
                _browserDialog.ReturnSelectedObject = true;

                if (returnType.Equals(BrowserType.ContentTypes)
                    || returnType.Equals(BrowserType.Folders)
                    || returnType.Equals(BrowserType.DocumentSets)
                    || returnType.Equals(BrowserType.FoldersExcludingDocumentSets))
                    _browserDialog.ParentValue = GetDocLib().DesignTimeValue;
                else
                    _browserDialog.IncludeObjects = true;
                
                _browserDialog.CancelClicked += new EventHandler(browserDialog_CancelClicked);
                _browserDialog.ShowDialog();

                // A selected content type replaces the document-set item's content type ID parts
                // with that single ID string.
                if (_browserDialog.SelectedContentType != null)
                {
                    _currentCreateDocSetItem.DocSetContentTypeId.Parts.Clear();
                    _currentCreateDocSetItem.DocSetContentTypeId.Parts.Add(_browserDialog.SelectedContentType.ID.ToString());
                }
            }
            catch (Exception ex)
            {
                this.ShowK2Error(resultField, ex.Message);
            }
            finally
            {
                _browserDialog.Dispose();
            }
        }

        /// <summary>
        /// Each field part added to the site box is accepted or rejected by a short-lived validator
        /// that is created and disposed on every call.
        /// </summary>
        private bool txtSiteURL_AddingFieldPart(object sender, K2FieldPart part)
        {
            using (SharePointValidation sharePointValidation = new SharePointValidation())
            {
                return sharePointValidation.IsValidSiteURLFieldPart(part);
            }
        }

        /// <summary>
        /// Works on local copies of the design-time site and library passed by ref. When evaluation
        /// fails with errors, each error is shown on the site or library box by its type, other
        /// types are ignored, and the method returns false. When evaluation fails with an empty
        /// error list, it falls through, stores the values and returns true.
        /// </summary>
        internal bool IsValidListFolder(bool isRequired)
        {
            K2Field siteUrl = _documentWizardDefinition.DesignTimeSiteURL;
            K2Field doclib = _documentWizardDefinition.DesignTimeDocLib;

            List<SharePointValidation.SharePointEvaluationError> errors = new List<SharePointValidation.SharePointEvaluationError>();
            if (!SharePointValidation.EvaluateDesignTimeSharePointList(txtSiteURL, ref siteUrl, txtDocLib, ref doclib, isRequired, BrowserType.DocumentLibraries, out errors).Equals(ModalWindowButtonTypes.btnValidationSuccessful))
            {
                if (!errors.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError errorMessage in errors)
                    {
                        switch (errorMessage.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                this.ShowK2Error(txtSiteURL, errorMessage.ErrorMessage);
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                this.ShowK2Error(txtDocLib, errorMessage.ErrorMessage);
                                break;
                        }
                    }
                    return false;
                }
            }
            _documentWizardDefinition.DesignTimeSiteURL = siteUrl;
            _documentWizardDefinition.DesignTimeDocLib = doclib;
            return true;
        }

        /// <summary>
        /// Same pattern as IsValidListFolder, extended to the content type box, with content type
        /// errors routed to txtDSContentType; the folder local is never passed to the evaluator, so
        /// it is written back unchanged.
        /// </summary>
        internal bool IsValidContentType(bool isRequired)
        {
            K2Field siteUrl = _documentWizardDefinition.DesignTimeSiteURL;
            K2Field doclib = _documentWizardDefinition.DesignTimeDocLib;
            K2Field folder = _documentWizardDefinition.DesignTimeDocLibFolder;
            K2Field contentType = _documentWizardDefinition.DesignTimeContentType;

            List<SharePointValidation.SharePointEvaluationError> errors = new List<SharePointValidation.SharePointEvaluationError>();

            if (!SharePointValidation.EvaluateDesignTimeSharePointContentType(txtSiteURL, ref siteUrl, txtDocLib, ref doclib, txtDSContentType, ref contentType, isRequired, true, BrowserType.DocumentLibraries, BrowserType.DocumentSets, out errors).Equals(ModalWindowButtonTypes.btnValidationSuccessful))
            {
                if (!errors.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError errorMessage in errors)
                    {
                        switch (errorMessage.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                this.ShowK2Error(txtSiteURL, errorMessage.ErrorMessage);
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                this.ShowK2Error(txtDocLib, errorMessage.ErrorMessage);
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointContentType:
                                this.ShowK2Error(txtDSContentType, errorMessage.ErrorMessage);
                                break;
                        }
                    }
                    return false;
                }
            }
            _documentWizardDefinition.DesignTimeSiteURL = siteUrl;
            _documentWizardDefinition.DesignTimeDocLib = doclib;
            _documentWizardDefinition.DesignTimeDocLibFolder = folder;
            _documentWizardDefinition.DesignTimeContentType = contentType;
            return true;
        }

        /// <summary>
        /// Unlike the list checks, this reads a single message from
        /// SharePointValidation.ErrorMessage instead of an error list, and stores the resolved site
        /// only on success.
        /// </summary>
        internal bool IsValidSite(bool isRequired)
        {
            K2Field siteURL = _documentWizardDefinition.DesignTimeSiteURL;
            if (!SharePointValidation.EvaluateDesignTimeSharePointSite(txtSiteURL, ref siteURL, isRequired).Equals(ModalWindowButtonTypes.btnValidationSuccessful))
            {
                this.ShowK2Error(txtSiteURL, SharePointValidation.ErrorMessage);
                return false;
            }
            else
            {
                _documentWizardDefinition.DesignTimeSiteURL = siteURL;
                return true;
            }
        }

        /// <summary>
        /// Same evaluation as IsValidListFolder; the folder and content type browse buttons use it
        /// to require a valid site and library before opening the browser.
        /// </summary>
        internal bool IsValidList(bool isRequired)
        {
            K2Field siteUrl = _documentWizardDefinition.DesignTimeSiteURL;
            K2Field doclib = _documentWizardDefinition.DesignTimeDocLib;

            List<SharePointValidation.SharePointEvaluationError> errors = new List<SharePointValidation.SharePointEvaluationError>();
            if (!SharePointValidation.EvaluateDesignTimeSharePointList(txtSiteURL, ref siteUrl, txtDocLib, ref doclib, isRequired, BrowserType.DocumentLibraries, out errors).Equals(ModalWindowButtonTypes.btnValidationSuccessful))
            {
                if (!errors.Count.Equals(0))
                {
                    foreach (SharePointValidation.SharePointEvaluationError errorMessage in errors)
                    {
                        switch (errorMessage.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                this.ShowK2Error(txtSiteURL, errorMessage.ErrorMessage);
                                break;

                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                this.ShowK2Error(txtDocLib, errorMessage.ErrorMessage);
                                break;
                        }
                    }
                    return false;
                }
            }
            _documentWizardDefinition.DesignTimeSiteURL = siteUrl;
            _documentWizardDefinition.DesignTimeDocLib = doclib;
            return true;
        }

        /// <summary>
        /// Resolves the site from the box and the stored design-time value; GetSPSDetails uses it
        /// as the browser's root.
        /// </summary>
        internal K2Field GetSiteUrl()
        {
            return SharePointValidation.GetSharePointSite(txtSiteURL, _documentWizardDefinition.DesignTimeSiteURL);
        }

        /// <summary>
        /// Resolves the library the same way; GetSPSDetails passes its design-time value as the
        /// browser's parent for folder, content type and document set kinds.
        /// </summary>
        internal K2Field GetDocLib()
        {
            return SharePointValidation.GetSharePointList(txtDocLib, _documentWizardDefinition.DesignTimeDocLib);
        }

        #endregion
    }
}
