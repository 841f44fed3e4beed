/*
 * Lets a wizard page configure where a records-management document comes from: either a SharePoint
 * site, library, folder and document name, or a process field. The page's data object can be a
 * RecordsManagementWizard or a RecordsManagementPropertyWizard, and the m-prefixed accessors pick
 * whichever one it is. On initialization the page builds its K2 fields and context buttons. On
 * activation LoadData copies the official file's document settings into the text boxes and
 * ConfigurePageView shows the grid rows for the chosen mode. On deactivation SaveData writes them
 * back. Validation and the Get Library/Get Folder browsers go through SharePointValidation, which
 * can update the page's design-time site and list fields; these are mirrored into the wizard
 * definition.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.ListItems;
using SourceCode.Workflow.Design.SharePoint.RecordsManagement;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.HostClientAPI;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.SharePoint.RecordsManagement.Resources;
using VBEnum = SourceCode.Workflow.Wizards.Validation.StandardValidation;
using VBEnum2 = SourceCode.Workflow.Wizards.Validation.StandardValidation.MimeType;


namespace SourceCode.Workflow.Wizards.SharePoint.RecordsManagement
{
    public partial class DocumentConnectionPage
    {
        #region Page Info
        #region Constructors
        /// <summary>
        /// The official file is stored before InitializeComponent because loading the XAML raises
        /// OnInitialized, and InitializeControls reads _OfficialFile.ProcessField there; with the
        /// assignments swapped it would be dereferenced while still null.
        /// </summary>
        public DocumentConnectionPage(PersistableContainerObject obj, SPOfficialFiles tempOfficialFile) : base(obj)
        {
            _OfficialFile = tempOfficialFile;
            this.InitializeComponent();

            // Insert code required on object creation below this point.  
            this.btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);
            // Starting help topic index; ConfigurePageView replaces it on each activation,
            // depending on the action and on whether the document comes from a process field.
            this.PageHelpIndex = "17003";
        }

        #endregion
        #endregion

        #region Local Variables
        /// <summary>
        /// Height in pixels of each visible field row in grdMain; the spacer rows between the field
        /// rows use a literal 5 instead.
        /// </summary>
        const int rowHeight = 25;
        const int rowHeight2 = 5;

        // Resource
        ResManager _resourceManager = null;

        // class variables
        List<SharePointValidation.SharePointEvaluationError> _evalErrorArray = new List<SharePointValidation.SharePointEvaluationError>();
        /// <summary>
        /// Context browser buttons are created in code rather than XAML; InitializeControls puts
        /// each one in column 4 of grdMain on its field's row and attaches it to the matching K2
        /// text box.
        /// </summary>
        Button _btnContextSiteURL = new Button();
        Button _btnContextList = new Button();
        Button _btnContextFolder = new Button();
        Button _btnContextDocument = new Button();
        Button _btnContextProcessField = new Button();
        /// <summary>
        /// The official file being edited: LoadData and ConfigurePageView read its Document
        /// settings into the text boxes, and SaveData writes them back.
        /// </summary>
        SourceCode.Workflow.Design.SharePoint.RecordsManagement.SPOfficialFiles _OfficialFile = null;
        /// <summary>
        /// Set by the browser dialog's CancelClicked event and reset to false before each dialog
        /// opens, so callers can tell whether the last browse was cancelled.
        /// </summary>
        bool _browserDialogCanceled = false;
        /// <summary>
        /// Design-time site and list values used to reach SharePoint while designing; validators
        /// receive them by ref and may replace them, and SetDesignTimeEditValue copies them into
        /// the wizard definition.
        /// </summary>
        SourceCode.Workflow.Authoring.K2Field DesignTimeSiteURL = new SourceCode.Workflow.Authoring.K2Field();
        SourceCode.Workflow.Authoring.K2Field DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field();

        #endregion

        #region Properties
        #region Wizard

        /// <summary>
        /// Null when the page's data object is not a RecordsManagementWizard; every m-prefixed
        /// accessor below tries this wizard first and the property wizard second.
        /// </summary>
        private RecordsManagementWizard RecordsManagementWizard
        {
            get
            {
                return this.DataObject as RecordsManagementWizard;
            }
        }
        private RecordsManagementPropertyWizard RecordsManagementPropertyWizard
        {
            get
            {
                return this.DataObject as RecordsManagementPropertyWizard;
            }
        }
        /// <summary>
        /// Only a RecordsManagementWizard can supply a definition, so this is null under the
        /// property wizard; callers such as SetDesignTimeEditValue and GetSiteUrl check for that.
        /// </summary>
        public RecordsManagementWizardDefinition RecordsManagementWizardDefinition
        {
            get
            {
                if (RecordsManagementWizard == null)
                    return null;
                if (RecordsManagementWizard.Definition == null)
                    return null;
                if (RecordsManagementWizard.Definition is RecordsManagementWizardDefinition == true)
                    return (Design.SharePoint.RecordsManagement.RecordsManagementWizardDefinition)this.RecordsManagementWizard.Definition;
                else
                    return null;
            }
        }

        #region "Local data"

        public SPOfficialFiles OfficialFile
        {
            get { return _OfficialFile; }
            set { _OfficialFile = value; }
        }
        #endregion
        #region "Wizard data"

        #region "Page specific"
        #endregion

        #region "Event wizard"
        /// <summary>
        /// Event settings shared with the hosting wizard; OnValidate walks its
        /// DocumentsToSendFromSharePoint and ConfigurePageView switches on its Action.
        /// </summary>
        public PropertyBag mEventProperties
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.EventProperties;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.EventProperties;
                }
                return null;
            }
            // The setter writes to every wizard cast that is non-null, rather than stopping at the
            // first as the getter does.
            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.EventProperties = value;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.EventProperties = value;
                }
            }
        }

        public CredentialCache mCredentialCache
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.CredentialCache;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.CredentialCache;
                }
                return null;
            }
        }

        public PropertyWizard mPropertyWizard
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard as PropertyWizard;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard as PropertyWizard;
                }
                return null;
            }
        }

        public RecordsManagementEvent mRecordsManagementEvent
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.RecordsManagementEvent;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.RecordsManagementEvent;
                }
                return null;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.RecordsManagementEvent = value;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.RecordsManagementEvent = value;
                }
            }
        }
        /// <summary>
        /// Falls back to WizardModes.New when the data object is neither wizard type.
        /// </summary>
        public WizardModes mMode
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.WizardMode;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.WizardMode;
                }
                return WizardModes.New;
            }
        }

        public bool mIsprocess
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    return this.RecordsManagementWizard.IsProcessField;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.IsProcessField;
                }
                return false;
            }
            set
            {
                if (this.RecordsManagementWizard != null)
                {
                    this.RecordsManagementWizard.IsProcessField = value;
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    this.RecordsManagementPropertyWizard.IsProcessField = value;
                }
            }
        }

        /// <summary>
        /// For the main wizard, a null wizard Host falls back to the base Wizard.Host; for the
        /// property wizard its Host is returned as is, even when null.
        /// </summary>
        public IWizardHostService mHost
        {
            get
            {
                if (this.RecordsManagementWizard != null)
                {
                    if (this.RecordsManagementWizard.Host != null)
                    {
                        return this.RecordsManagementWizard.Host;
                    }
                    else
                    {
                        return this.Wizard.Host;
                    }
                }
                if (this.RecordsManagementPropertyWizard != null)
                {
                    return this.RecordsManagementPropertyWizard.Host;
                }
                return null;
            }
        }

        /// <summary>
        /// Asks whichever wizard hosts the page to recompute which pages apply; SaveData calls this
        /// after storing the document settings.
        /// </summary>
        private void mTogglePages()
        {
            if (this.RecordsManagementWizard != null)
            {
                this.RecordsManagementWizard.ToggleCorrectPages();
            }
            if (this.RecordsManagementPropertyWizard != null)
            {
                this.RecordsManagementPropertyWizard.ToggleCorrectPages();
            }
        }
        #endregion

        #endregion
        #endregion
        #endregion

        #region Dialog Methods
        private void SetIndex()
        {
        }

        /// <summary>
        /// Resources are applied after base initialization and before InitializeControls, so the
        /// control setup runs on a localized page.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //Localization
            this._resourceManager = new ResManager(RecordsManagementWizard.ResourcePath);
            this._resourceManager.InitializeResources(this);

            // initialize controls
            this.InitializeControls();
        }
        /// <summary>
        /// Each activation reloads the text boxes from the official file and reconfigures the
        /// visible rows; returning true lets the page open.
        /// </summary>
        protected override bool OnActivate()
        {
            this.LoadData();
            return true;
        }
        /// <summary>
        /// Saving on deactivate means the official file reflects the page whenever the wizard moves
        /// away from it.
        /// </summary>
        protected override bool OnDeactivate()
        {
            this.SaveData();
            return true;
        }
        /// <summary>
        /// Errors from earlier runs are cleared first, so only the problems found in this pass stay
        /// visible.
        /// </summary>
        protected override bool OnValidate()
        {
            HideErrors();
            // With no plugin context on the site box, validation is skipped and the page passes.
            if (this.k2txtSiteURL.PluginContext == null)
                return true;

            bool bRet = true;
            // Document mode checks the site, the library and the file name in turn; each failure
            // marks its own box, and the checks keep running so the user sees every error at once.
            if (_OfficialFile.Document.PartOfProcess == false)
            {
                if (!this.IsValidSite(false))
                    bRet = false;
                if (!this.IsValidList(false))
                    bRet = false;
                if (!this.IsValidFilename())
                    bRet = false;
                if (this.IsDuplicated())
                    bRet = false;
            }
            else
            {
                // Process-field mode needs at least one part in the process field box.
                if (this.k2txtProcessField.K2Field.Parts.Count.Equals(0))
                {
                    this.ShowK2Error(this.k2txtProcessField, Resource.errorNoFieldValueSupplied);
                    bRet = false;
                }
                // The chosen process field must not match, by the XmlFieldName of its first part,
                // the process field already recorded on any document in the event's send list;
                // each match shows the same error.
                foreach (SPOfficialFiles officialFile in mEventProperties.DocumentsToSendFromSharePoint)
                {
                    if ((officialFile.Record.PartOfProcessField.Parts.Count > 0) && (officialFile.Record.PartOfProcessField.Parts[0] != null) && (this.k2txtProcessField.K2Field.Parts.Count > 0))
                    {
                        if ((officialFile.Record.PartOfProcessField.Parts[0] as SourceCode.Workflow.Design.XmlFieldPart).XmlFieldName == (this.k2txtProcessField.K2Field.Parts[0] as SourceCode.Workflow.Design.XmlFieldPart).XmlFieldName)
                        {
                            this.ShowK2Error(this.k2txtProcessField, Resource.errorCannotUseThisProcessField);
                            bRet = false;
                        }
                    }
                }

                if (this.IsDuplicated())
                    bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Serializes the current site URL and library fields under the keys "SiteURL" and
        /// "SiteLibrary" into a new memory stream; any exception during this yields null instead of
        /// a stream.
        /// </summary>
        protected override Stream OnGetDataObject()
        {
            try
            {
                SourceCode.Workflow.Authoring.K2Field theK2Field = new SourceCode.Workflow.Authoring.K2Field();
                SerializationInfoProvider objSerializer = new SerializationInfoProvider();
                ListItemFields objListItemFields = new ListItemFields();
                objListItemFields.K2Fields.Add("SiteURL", this.k2txtSiteURL.K2Field);
                objListItemFields.K2Fields.Add("SiteLibrary", this.k2txtSiteLibrary.K2Field);
                System.IO.MemoryStream stream = new MemoryStream();
                objSerializer.Save(objListItemFields, stream);
                return stream;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Managed cleanup runs only when disposing is true; the field references below are nulled
        /// in both cases before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                //cleanup
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }

                if (_evalErrorArray != null)
                {
                    _evalErrorArray.Clear();
                }

                if (this.DesignTimeSiteURL != null)
                {
                    this.DesignTimeSiteURL.Dispose();
                }
                if (this.DesignTimeSiteList != null)
                {
                    this.DesignTimeSiteList.Dispose();
                }
                // Unhooks the handlers that the constructor and InitializeControls attached, so
                // the controls no longer reference this page.
                this.lblSetupDesignTimeValues.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
                this.btnTestSiteURL.Click -= new RoutedEventHandler(this.btnTestSiteURL_Click);
                this.btnGetLibrary.Click -= new RoutedEventHandler(this.btnGetLibrary_OnClick);
                this.btnGetFolder.Click -= new RoutedEventHandler(this.btnGetFolder_OnClick);



                this.lblDocument = null;
                this.lblDocumentSource = null;
                this.lblFolder = null;

                this.lblProcessField = null;
                this.lblSetupDesignTimeValues = null;
                this.lblSiteLibrary = null;
                this.lblSiteURL = null;
                this.btnGetFolder = null;
                this.btnGetLibrary = null;
                this.btnTestSiteURL = null;



            }
            _resourceManager = null;
            DesignTimeSiteList = null;
            DesignTimeSiteURL = null;
            _evalErrorArray = null;
            base.Dispose(disposing);
        }

        #endregion
        #region Control Event Handlers

        /// <summary>
        /// Tests the connection with the site box's design-time value and the wizard's credential
        /// cache.
        /// </summary>
        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            WizardHelper.TestConnection(mPropertyWizard, k2txtSiteURL.DesignTimeValue, mCredentialCache);
        }
        /// <summary>
        /// The wait cursor spans the site check and the browse; the library browser opens only when
        /// the site validates with isRequired set to true.
        /// </summary>
        private void btnGetLibrary_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();

            mHost.ChangeMouseCursorToWaiting();

            if (this.IsValidSite(true) == true)
            {
                _browserDialogCanceled = false;
                this.GetSPSDetails(BrowserType.DocumentLibraries, this.k2txtSiteLibrary);
            }

            mHost.ResetMouseCursor();
        }
        /// <summary>
        /// Browsing folders first requires a valid library; the folder box's error is cleared only
        /// when the dialog was not cancelled.
        /// </summary>
        private void btnGetFolder_OnClick(object sender, RoutedEventArgs e)
        {
            HideErrors();
            mHost.ChangeMouseCursorToWaiting();

            if (this.IsValidList(true) == true)
            {
                _browserDialogCanceled = false;
                this.GetSPSDetails(BrowserType.Folders, this.k2txtFolder);
                if (!_browserDialogCanceled)
                {
                    this.HideK2Error(this.k2txtFolder);
                }
            }

            mHost.ResetMouseCursor();
        }
        /// <summary>
        /// Index 0 means the document is located by site and library, and index 1 means it comes
        /// from a process field; any other index leaves the flag unchanged before the view is
        /// rebuilt.
        /// </summary>
        private void cboDocumentSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HideErrors();

            if (cboDocumentSource.SelectedIndex != -1)
            {
                if (cboDocumentSource.SelectedIndex == 0)
                {
                    _OfficialFile.Document.PartOfProcess = false;
                }
                if (cboDocumentSource.SelectedIndex == 1)
                {
                    _OfficialFile.Document.PartOfProcess = true;
                }
                ConfigurePageView();

            }
        }
        /// <summary>
        /// Works on clones of the definition's design-time values, so the editor changes only the
        /// page's copies until they are written back at the end.
        /// </summary>
        void lblSetupDesignTimeValues_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DesignTimeSiteURL = RecordsManagementWizardDefinition.DesignTimeSiteURL.Clone<SourceCode.Workflow.Authoring.K2Field>();
            DesignTimeSiteList = RecordsManagementWizardDefinition.DesignTimeSiteList.Clone<SourceCode.Workflow.Authoring.K2Field>();
            // A stored list value opens the combined site and list editor; otherwise a stored site
            // value opens the site editor alone; when both are empty, no editor opens.
            if (!RecordsManagementWizardDefinition.DesignTimeSiteList.DesignTimeValue.Equals(""))
            {
                using (SharePointValidation DesignTest = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    DesignTest.EditSharePointList(k2txtSiteURL.K2Field, ref DesignTimeSiteURL, k2txtSiteLibrary.K2Field, ref DesignTimeSiteList, BrowserType.DocumentLibraries);
                }
            }
            else if (!RecordsManagementWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals(""))
            {
                using (SharePointValidation DesignTest = new SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
                {
                    DesignTest.EditSharePointSite(k2txtSiteURL.K2Field, ref DesignTimeSiteURL);
                }
            }
            // The edited values are cloned back into the definition, and the link label is
            // refreshed to reflect them.
            RecordsManagementWizardDefinition.DesignTimeSiteURL = DesignTimeSiteURL.Clone<SourceCode.Workflow.Authoring.K2Field>();
            RecordsManagementWizardDefinition.DesignTimeSiteList = DesignTimeSiteList.Clone<SourceCode.Workflow.Authoring.K2Field>();
            this.SetDesignTimeEditValue();
        }
        private void _browserDialog_CancelClicked(object sender, System.EventArgs e)
        {
            _browserDialogCanceled = true;
        }
        #endregion

        #region "Public and Private methods/subs"
        /// <summary>
        /// The folder and process-field boxes are not loaded here; ConfigurePageView, called at the
        /// end, assigns all five boxes from the official file.
        /// </summary>
        private void LoadData()
        {
            k2txtSiteURL.K2Field = this._OfficialFile.Document.SiteURL;
            k2txtSiteLibrary.K2Field = this._OfficialFile.Document.Library;
            k2txtDocument.K2Field = this._OfficialFile.Document.Name;
            // Add Context Services
            Shared.AddContextService(k2txtSiteURL, mPropertyWizard, typeof(SharePointURL));
            Shared.AddContextService(k2txtSiteLibrary, mPropertyWizard);
            Shared.AddContextService(k2txtFolder, mPropertyWizard);
            Shared.AddContextService(k2txtDocument, mPropertyWizard);
            Shared.AddContextService(k2txtProcessField, mPropertyWizard);
            this.ConfigurePageView();
        }
        /// <summary>
        /// In document mode the process field's parts are cleared so that no stale field stays on
        /// the document; in process mode the box's field is stored and replaces the document's
        /// process field.
        /// </summary>
        private void SaveData()
        {
            this._OfficialFile.Document.SiteURL = k2txtSiteURL.K2Field;
            this._OfficialFile.Document.Library = k2txtSiteLibrary.K2Field;
            this._OfficialFile.Document.Folder = k2txtFolder.K2Field;
            this._OfficialFile.Document.Name = k2txtDocument.K2Field;
            if (_OfficialFile.Document.PartOfProcess == false)
            {
                _OfficialFile.Document.PartOfProcessField.Parts.Clear();
            }
            else
            {
                _OfficialFile.Document.PartOfProcessField = k2txtProcessField.K2Field;
            }

            mTogglePages();
        }

        /// <summary>
        /// The link label starts cleared and disabled, and it becomes an underlined, enabled link
        /// only when the definition holds a design-time site or list value. For example, a site
        /// value with an empty list value still enables it. Any exception hides the label instead.
        /// </summary>
        internal void SetDesignTimeEditValue()
        {
            try
            {
                lblSetupDesignTimeValues.Text = "";
                lblSetupDesignTimeValues.IsEnabled = false;
                if (RecordsManagementWizardDefinition == null)
                {
                    return;
                }
                // The page's design-time fields overwrite the definition's values on every call,
                // so the page's copies take precedence.
                RecordsManagementWizardDefinition.DesignTimeSiteURL = DesignTimeSiteURL.Clone<SourceCode.Workflow.Authoring.K2Field>();
                RecordsManagementWizardDefinition.DesignTimeSiteList = DesignTimeSiteList.Clone<SourceCode.Workflow.Authoring.K2Field>();
                if (!RecordsManagementWizardDefinition.DesignTimeSiteURL.DesignTimeValue.Equals(string.Empty) || !RecordsManagementWizardDefinition.DesignTimeSiteList.DesignTimeValue.Equals(string.Empty))
                {
                    lblSetupDesignTimeValues.IsEnabled = true;
                    lblSetupDesignTimeValues.TextDecorations = System.Windows.TextDecorations.Underline;
                    lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
                }
            }
            catch
            {
                lblSetupDesignTimeValues.Visibility = Visibility.Hidden;
            }
        }

        #region "Form Interface members"


        /// <summary>
        /// The design-time fields are bound to whichever wizard is the data object. When a
        /// definition exists, any field with a null or empty design-time value is replaced by a
        /// clone of the definition's value.
        /// </summary>
        private void InitializeControls()
        {
            if (this.RecordsManagementWizard != null)
            {
                DesignTimeSiteURL = new SourceCode.Workflow.Authoring.K2Field(this.RecordsManagementWizard);
                DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field(this.RecordsManagementWizard);
            }
            if (this.RecordsManagementPropertyWizard != null)
            {
                DesignTimeSiteURL = new SourceCode.Workflow.Authoring.K2Field(this.RecordsManagementPropertyWizard);
                DesignTimeSiteList = new SourceCode.Workflow.Authoring.K2Field(this.RecordsManagementPropertyWizard);
            }

            if (RecordsManagementWizardDefinition != null)
            {
                if (string.IsNullOrEmpty(DesignTimeSiteURL.DesignTimeValue))
                {
                    DesignTimeSiteURL = RecordsManagementWizardDefinition.DesignTimeSiteURL.Clone<SourceCode.Workflow.Authoring.K2Field>();
                }

                if (string.IsNullOrEmpty(DesignTimeSiteList.DesignTimeValue))
                {
                    DesignTimeSiteList = RecordsManagementWizardDefinition.DesignTimeSiteList.Clone<SourceCode.Workflow.Authoring.K2Field>();
                }
            }


            // buttons and labels
            this.k2txtSiteURL.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.mRecordsManagementEvent);
            this.k2txtSiteURL.AllowDrop = true;
            this.k2txtSiteURL.IsRequired = true;
            // Each field sits on an even grid row (2, 4, 6, 8 and 10 for site, library, folder,
            // document and process field), and its context button goes in column 4 of the same
            // row.
            Grid.SetColumn(this._btnContextSiteURL, 4);
            Grid.SetRow(this._btnContextSiteURL, 2);
            this.grdMain.Children.Add(this._btnContextSiteURL);
            this._btnContextSiteURL.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this.k2txtSiteURL.ContextBrowserButton = this._btnContextSiteURL;
            this.k2txtSiteLibrary.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.mRecordsManagementEvent);
            this.k2txtSiteLibrary.AllowUserInput = true;
            this.k2txtSiteLibrary.IsRequired = true;
            Grid.SetColumn(this._btnContextList, 4);
            Grid.SetRow(_btnContextList, 4);
            this.grdMain.Children.Add(this._btnContextList);
            this._btnContextList.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this.k2txtSiteLibrary.ContextBrowserButton = this._btnContextList;
            this.btnGetLibrary.Click += new RoutedEventHandler(btnGetLibrary_OnClick);
            // current folder
            this.k2txtFolder.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.mRecordsManagementEvent);
            this.k2txtFolder.AllowUserInput = true;
            Grid.SetColumn(_btnContextFolder, 4);
            Grid.SetRow(_btnContextFolder, 6);
            this.grdMain.Children.Add(_btnContextFolder);
            this._btnContextFolder.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this.k2txtFolder.ContextBrowserButton = this._btnContextFolder;

            this.btnGetFolder.Click += new RoutedEventHandler(btnGetFolder_OnClick);

            this.k2txtDocument.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.mRecordsManagementEvent);
            this.k2txtDocument.AllowUserInput = true;
            this.k2txtDocument.AllowDrop = true;
            this.k2txtDocument.IsRequired = true;
            Grid.SetColumn(_btnContextDocument, 4);
            Grid.SetRow(_btnContextDocument, 8);
            this.grdMain.Children.Add(_btnContextDocument);
            this._btnContextDocument.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this.k2txtDocument.ContextBrowserButton = this._btnContextDocument;
            this.k2txtProcessField.K2Field = new SourceCode.Workflow.Authoring.K2Field(this.mRecordsManagementEvent);
            this.k2txtProcessField.AllowUserInput = false;
            this.k2txtProcessField.AllowDrop = true;
            this.k2txtProcessField.IsRequired = true;
            Grid.SetColumn(_btnContextProcessField, 4);
            Grid.SetRow(_btnContextProcessField, 10);
            this.grdMain.Children.Add(_btnContextProcessField);
            this._btnContextProcessField.Style = (Style)this.FindResource("K2ContextBrowserButtonStyle");
            this.k2txtProcessField.ContextBrowserButton = this._btnContextProcessField;
            // Clears any parts on the official file's own ProcessField when the page is built; the
            // page edits Document.PartOfProcessField instead.
            _OfficialFile.ProcessField.Parts.Clear();

            this.lblSetupDesignTimeValues.MouseDown += new System.Windows.Input.MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
            this.lblSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
        }


        private void ShowMessage(string Title, string Message)
        {
            ModalWindow.ShowMessage(mHost.WindowHandle, Title, Message, ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// Clears error markers from all five input boxes; validation and the browse buttons call
        /// this before checking again.
        /// </summary>
        private void HideErrors()
        {
            this.HideK2Error(this.k2txtSiteURL);
            this.HideK2Error(this.k2txtSiteLibrary);
            this.HideK2Error(this.k2txtFolder);
            this.HideK2Error(this.k2txtDocument);
            this.HideK2Error(this.k2txtProcessField);
        }

        private string GetResString(string field)
        {
            return this._resourceManager.ResMngr.GetString(field);
        }


        /// <summary>
        /// All rows are collapsed first and then only the rows for the current mode are shown. The
        /// document's PartOfProcess flag is taken from the wizard's IsProcessField on every call,
        /// so it overrides the value the combo handler has just stored.
        /// </summary>
        public void ConfigurePageView()
        {
            this.HideControls();
            _OfficialFile.Document.PartOfProcess = mIsprocess;

            switch (mEventProperties.Action)
            {
                case ActionTypes.Document:
                    {
                        switch (mMode)
                        {
                            case WizardModes.New:
                                this.SetDocumentSourceVisable(true);
                                break;
                            case WizardModes.Edit:
                                this.SetDocumentSourceVisable(false);
                                break;
                        }

                        // Only the Document action changes the title and info bar text between
                        // process-field and document wording; InOut keeps the existing text.
                        if (_OfficialFile.Document.PartOfProcess)
                        {
                            this.pageRecordsManagementDocumentConnectionPage.TitleBarContent = this.GetResString("pageRecordsManagementDocumentConnectionContentFieldPage_TitleBarContent");
                            this.pageRecordsManagementDocumentConnectionPage.InfoBarContent = this.GetResString("pageRecordsManagementDocumentConnectionContentFieldPage_InfoBarContent");
                            this.cboDocumentSource.SelectedIndex = 1;
                            this.SetProcessFieldVisable(true);
                        }
                        else
                        {
                            this.pageRecordsManagementDocumentConnectionPage.TitleBarContent = this.GetResString("pageRecordsManagementDocumentConnectionDocumentPage_TitleBarContent");
                            this.pageRecordsManagementDocumentConnectionPage.InfoBarContent = this.GetResString("pageRecordsManagementDocumentConnectionDocumentPage_InfoBarContent");
                            this.cboDocumentSource.SelectedIndex = 0;
                            this.SetSiteVisable(true);
                            this.SetListVisable(true);
                            this.SetFolderVisable(true);
                            this.SetDocumentVisable(true);
                        }
                        break;
                    }
                case ActionTypes.InOut:
                    {

                        switch (mMode)
                        {
                            case WizardModes.New:
                                this.SetDocumentSourceVisable(true);
                                break;
                            case WizardModes.Edit:
                                this.SetDocumentSourceVisable(false);
                                break;
                        }


                        if (_OfficialFile.Document.PartOfProcess)
                        {
                            this.cboDocumentSource.SelectedIndex = 1;
                            this.SetProcessFieldVisable(true);
                        }
                        else
                        {
                            this.cboDocumentSource.SelectedIndex = 0;
                            this.SetSiteVisable(true);
                            this.SetListVisable(true);
                            this.SetFolderVisable(true);
                            this.SetDocumentVisable(true);
                        }
                        break;
                    }
            }
            // The text boxes are reassigned after the rows are set, so all five show the official
            // file's current document fields, including folder and process field.
            SetDesignTimeEditValue();
            this.k2txtSiteURL.K2Field = this._OfficialFile.Document.SiteURL;
            this.k2txtSiteLibrary.K2Field = this._OfficialFile.Document.Library;
            this.k2txtFolder.K2Field = this._OfficialFile.Document.Folder;
            this.k2txtDocument.K2Field = this._OfficialFile.Document.Name;
            this.k2txtProcessField.K2Field = this._OfficialFile.Document.PartOfProcessField;
            // Document action uses a separate help topic for process-field mode; InOut always uses
            // the document-mode topic.
            if (mEventProperties.Action == ActionTypes.Document)
            {
                if (!_OfficialFile.Document.PartOfProcess)
                {
                    this.PageHelpIndex = "17021";
                }
                else if (_OfficialFile.Document.PartOfProcess)
                {
                    this.PageHelpIndex = "17020";
                }
            }
            if (mEventProperties.Action == ActionTypes.InOut)
            {
                this.PageHelpIndex = "17021";
            }
        }


        /// <summary>
        /// Collapses every group of rows, so that each ConfigurePageView call starts from an empty
        /// layout.
        /// </summary>
        private void HideControls()
        {
            this.SetDocumentSourceVisable(false);
            this.SetSiteVisable(false);
            this.SetListVisable(false);
            this.SetFolderVisable(false);
            this.SetDocumentVisable(false);
            this.SetProcessFieldVisable(false);
        }
        private GridLength GridLength(double val)
        {
            return new GridLength(val);
        }
        private void SetDocumentSourceVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[0].Height = this.GridLength(0d);
            }
            else
            {
                this.grdMain.RowDefinitions[0].Height = this.GridLength(0d);
            }
        }
        /// <summary>
        /// Each Set*Visable method toggles a pair of rows: an odd spacer row of 5 and the even
        /// field row of rowHeight above which its context button sits. For example, showing the
        /// site sets row 1 to 5 and row 2 to 25, and hiding it sets both to 0.
        /// </summary>
        private void SetSiteVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[1].Height = this.GridLength(5d);
                this.grdMain.RowDefinitions[2].Height = this.GridLength(DocumentConnectionPage.rowHeight);
            }
            else
            {
                this.grdMain.RowDefinitions[1].Height = this.GridLength(0d);
                this.grdMain.RowDefinitions[2].Height = this.GridLength(0d);
            }
        }
        private void SetListVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[3].Height = this.GridLength(5d);
                this.grdMain.RowDefinitions[4].Height = this.GridLength(DocumentConnectionPage.rowHeight);
            }
            else
            {
                this.grdMain.RowDefinitions[3].Height = this.GridLength(0d);
                this.grdMain.RowDefinitions[4].Height = this.GridLength(0d);
            }

        }
        private void SetFolderVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[5].Height = this.GridLength(5d);
                this.grdMain.RowDefinitions[6].Height = this.GridLength(DocumentConnectionPage.rowHeight);
            }
            else
            {
                this.grdMain.RowDefinitions[5].Height = this.GridLength(0d);
                this.grdMain.RowDefinitions[6].Height = this.GridLength(0d);
            }

        }
        private void SetDocumentVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[7].Height = this.GridLength(5d);
                this.grdMain.RowDefinitions[8].Height = this.GridLength(DocumentConnectionPage.rowHeight);
            }
            else
            {
                this.grdMain.RowDefinitions[7].Height = this.GridLength(0d);
                this.grdMain.RowDefinitions[8].Height = this.GridLength(0d);
            }
        }
        private void SetProcessFieldVisable(bool isVisable)
        {
            if (isVisable)
            {
                this.grdMain.RowDefinitions[9].Height = this.GridLength(5d);
                this.grdMain.RowDefinitions[10].Height = this.GridLength(DocumentConnectionPage.rowHeight);
            }
            else
            {
                this.grdMain.RowDefinitions[9].Height = this.GridLength(0d);
                this.grdMain.RowDefinitions[10].Height = this.GridLength(0d);
            }
        }
        #endregion
        #region "Data Validation Methods"
        //Validate the Sharepoint Site URL            
        private bool IsValidSite(bool isRequired)
        {
            // A site box without parts fails at once with the no-value error, without contacting
            // SharePoint.
            if (this.k2txtSiteURL.K2Field.Parts.Count.Equals(0))
            {
                this.ShowK2Error(this.k2txtSiteURL, Resource.errorNoFieldValueSupplied);
                return false;
            }
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation oValidator = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
            {
                // The validator can replace DesignTimeSiteURL through ref. A Cancel result marks
                // the site box with the validator's message; any other result refreshes the
                // design-time link from the possibly updated value.
                if (oValidator.EvaluateDesignTimeSharePointSite(this.k2txtSiteURL, ref this.DesignTimeSiteURL, isRequired) == ModalWindowButtonTypes.Cancel)
                {
                    this.ShowK2Error(this.k2txtSiteURL, oValidator.ErrorMessage);
                    return false;
                }
                else
                {
                    SetDesignTimeEditValue();
                }
            }
            return true;
        }


        //Validate the Sharepoint List
        private bool IsValidList(bool isRequired)
        {
            if (this.k2txtSiteLibrary.K2Field.Parts.Count.Equals(0))
            {
                this.ShowK2Error(this.k2txtSiteLibrary, Resource.errorNoFieldValueSupplied);
                return false;
            }
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation oValidator = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
            {
                // Site and list are evaluated together against all list types, and either
                // design-time field can be replaced through ref.
                if (oValidator.EvaluateDesignTimeSharePointList(this.k2txtSiteURL, ref this.DesignTimeSiteURL, this.k2txtSiteLibrary, ref this.DesignTimeSiteList, isRequired, BrowserType.AllLists) == ModalWindowButtonTypes.Cancel)
                {
                    // On Cancel, errors are shown from _evalErrorArray when it has entries;
                    // otherwise the validator's message is shown on the library box. Either way
                    // the list is invalid.
                    if (!this._evalErrorArray.Count.Equals(0))
                    {

                        
                        foreach (SharePointValidation.SharePointEvaluationError sharePointEvaluationError in this._evalErrorArray)
                        {
                            switch (sharePointEvaluationError.SharePointErrorType)
                            {
                                case SharePointValidation.eSharePointErrorType.SharePointSite:
                                    this.ShowK2Error(this.k2txtSiteURL, sharePointEvaluationError.ErrorMessage);
                                    break;
                                case SharePointValidation.eSharePointErrorType.SharePointList:
                                    this.ShowK2Error(this.k2txtSiteLibrary, sharePointEvaluationError.ErrorMessage);
                                    break;
                            }
                        }
                        return false;
                    }
                    this.ShowK2Error(this.k2txtSiteLibrary, oValidator.ErrorMessage);
                    return false;
                }
                else
                {
                    SetDesignTimeEditValue();
                }
            }
            return true;
        }


        // Validate the Filename
        private bool IsValidFilename()
        {
            // bValuetype is true when at least one part of the document name is not a
            // ValueTypePart. For example, a name made only of literal text leaves it false.
            bool bValuetype = false;
            for (int i = 0; i <= this.k2txtDocument.K2Field.Parts.Count - 1; i++)
            {
                if (!(this.k2txtDocument.K2Field.Parts[i] is ValueTypePart))
                {
                    bValuetype = true;
                    break;
                }
            }
            // A disabled document box always passes; an enabled box that is empty fails before any
            // SharePoint check.
            if (this.k2txtDocument.IsEnabled)
            {
                if (this.k2txtDocument.IsEmpty)
                {
                    this.ShowK2Error(this.k2txtDocument, Resource.errorNoFieldValueSupplied);
                    return false;
                }
                if (bValuetype)
                {
                    using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation oValidator = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
                    {
                        // The name is evaluated as a SharePoint list item that accepts any MIME
                        // type, and a false result puts the validator's message on the document
                        // box.
                        if (oValidator.EvaluateDesignTimeSharePointListItem(this.k2txtDocument.K2Field, false, VBEnum2.ANY) == false)
                        {
                            this.ShowK2Error(this.k2txtDocument, oValidator.ErrorMessage);
                            return false;
                        }
                    }
                }
                else if (!bValuetype)
                {
                    //URL
                    using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation oValidator = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(this.mHost, this.mRecordsManagementEvent.EventItem, this.mCredentialCache))
                    {
                        if (oValidator.EvaluateDesignTimeSharePointListItem(this.k2txtDocument.K2Field, false, VBEnum2.ANY) == false)
                        {
                            this.ShowK2Error(this.k2txtDocument, oValidator.ErrorMessage);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        //Main Browser Function
        private void GetSPSDetails(BrowserType ReturnType, K2TextBox ResultField)
        {

            // Shows the SharePoint browser modally for the requested object type and writes the
            // selection into ResultField; exceptions are shown as errors on that box instead of
            // being thrown.
            DialogWindow ugBrowser = null;
            this.mHost.ChangeMouseCursorToWaiting();

            try
            {
                ugBrowser = new DialogWindow(this.mHost);
                ugBrowser.Type = ReturnType;
                ugBrowser.SiteURL = this.GetSiteUrl();
                ugBrowser.CredentialCache = this.mCredentialCache;
                ugBrowser.ResultField = ResultField;
                ugBrowser.ViewHidden = false;
                // Folder and content-type browsing is scoped under the library from GetMainDocLib;
                // other types ask the dialog to return the selected object itself.
                if (ReturnType.Equals(BrowserType.ContentTypes) || ReturnType.Equals(BrowserType.Folders))
                {
                    ugBrowser.ParentValue = GetMainDocLib();
                }
                else
                {
                    ugBrowser.ReturnSelectedObject = true;
                    ugBrowser.IncludeObjects = true;
                }

                ugBrowser.CancelClicked += new EventHandler(_browserDialog_CancelClicked);
                this._browserDialogCanceled = false;
                ugBrowser.ShowDialog();
            }
            catch (Exception ex)
            {
                this.ShowK2Error(ResultField, ex.Message);
            }
            finally
            {
                // Runs even when the dialog throws: it restores the cursor, disposes the dialog
                // and detaches the cancel handler.
                this.mHost.ResetMouseCursor();
                if (ugBrowser != null)
                {
                    ugBrowser.Dispose();
                    ugBrowser.CancelClicked -= new EventHandler(_browserDialog_CancelClicked);
                    ugBrowser = null;
                }
            }

        }

        /// <summary>
        /// Resolves the library box against the page's design-time list through a temporary
        /// validator.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field GetDocLib()
        {
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation DesignTest = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
            {
                return DesignTest.GetSharePointList(this.k2txtSiteLibrary.K2Field, this.DesignTimeSiteList);
            }
        }

        /// <summary>
        /// Returns the resolved library name up to its first slash. For example, "Shared
        /// Documents/Archive" yields "Shared Documents", and a name without a slash is returned
        /// whole.
        /// </summary>
        private string GetMainDocLib()
        {
            SourceCode.Workflow.Authoring.K2Field _SiteLibrary = this.GetDocLib();
            if (!this.GetDocLib().DesignTimeValue.Contains("/"))
            {
                return _SiteLibrary.DesignTimeValue;
            }
            else
            {
                return _SiteLibrary.DesignTimeValue.Split('/')[0];
            }
        }

        /// <summary>
        /// The result is a clone taken before the validator is disposed at the end of the using
        /// block, and GetSPSDetails uses it as the browser's site URL.
        /// </summary>
        private SourceCode.Workflow.Authoring.K2Field GetSiteUrl()
        {
            SourceCode.Workflow.Authoring.K2Field siteUrl;
            using (SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation DesignTest = new SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation(mHost, mRecordsManagementEvent.EventItem, mCredentialCache))
            {
                bool valid;
                // Resolving the site also saves the result into the definition's design-time URL,
                // when there is a definition, so browsing changes the stored design-time value as
                // a side effect.
                siteUrl = DesignTest.GetSharePointSite(k2txtSiteURL.K2Field, DesignTimeSiteURL, out valid).Clone<SourceCode.Workflow.Authoring.K2Field>();
                if (RecordsManagementWizardDefinition != null)
                    RecordsManagementWizardDefinition.DesignTimeSiteURL = siteUrl;

            }
            return siteUrl;
        }


        private bool IsDuplicated()
        {
            return false;
        }








        #endregion


        #endregion
    }
}
