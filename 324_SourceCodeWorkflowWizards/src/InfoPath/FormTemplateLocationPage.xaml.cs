/*
 * Lets the user choose where a form template comes from: a file path or web address, a SharePoint
 * form library with a content type, or a template picked from external process templates.
 * OnInitialized builds the text boxes and then copies the FormTemplateItem data object into them
 * through LoadData. The controlRoles map then shows only the controls for the chosen location.
 * OnValidate checks the chosen location and retries with new credentials when a request returns
 * 401, then SaveData writes the controls back to the data object. The _hasSetDataObject flag lets
 * SaveData run only once until a text edit or a location change clears it.
 * FormTemplate.Credentials carries the credential cache between the browse dialogs and the
 * validation steps.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using Microsoft.Win32;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// Interaction logic for FormTemplateLocationPage.xaml
    /// </summary>
    public partial class FormTemplateLocationPage : SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Fields

        /// <summary>
        /// Set in OnInitialized. Until then SetLocation, GetLocation, ToggleLocationControls,
        /// InitializeFormTemplateOpenFileDialog and the combo selection handler do nothing, or
        /// return a default, so selection events raised during loading cannot toggle controls or
        /// clear the save flag.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// True once SaveData has copied the controls into FormTemplate and re-read the xsn. Any
        /// text change or location change sets it back to false, so the next SaveData runs again. A
        /// successful OnValidate followed by OnDeactivate therefore saves only once.
        /// </summary>
        private bool _hasSetDataObject = false;
        private ComboBoxItem _cbiLocation;
        /// <summary>
        /// Created once in OnInitialized and reused on each click of the file browse button.
        /// </summary>
        private OpenFileDialog _ofdFormTemplate;
        /// <summary>
        /// Maps each location-specific control to the one location for which it is shown.
        /// switchControls makes matching controls visible and collapses the rest. Controls not in
        /// the map, such as the location combo box, are never touched.
        /// </summary>
        Dictionary<Control, FormTemplateLocations> controlRoles;
        private IWizardPage[] _otherMiniWizardPages;
        /// <summary>
        /// When set, it is told through SetWizardState whether the Connector location is active.
        /// When it is null, that notice is skipped.
        /// </summary>
        private IModalWindow _parentWindow;
        #endregion

        #region Constructors & Initializer

        /// <summary>
        /// This constructor leaves both Wizard and controlRoles unset. ToggleLocationControls
        /// builds controlRoles on its first use.
        /// </summary>
        public FormTemplateLocationPage(FormTemplateItem dataObject)
            : base(dataObject)
        {
            InitializeComponent();
        }

        public FormTemplateLocationPage(FormTemplateItem dataObject,
            PropertyWizard baseWizard)
            : base(dataObject)
        {
            // Wizard is assigned before InitializeComponent because the WPF initialization path
            // runs OnInitialized, and OnSetPluginContext inside it reads this.Wizard.
            if (baseWizard == null)
                throw new ArgumentNullException("baseWizard");

            this.Wizard = baseWizard;

            this.InitializeComponent();
            // Rebuilds the role map from the named XAML controls. InitializeControlRoles always
            // starts from a new dictionary, so an earlier lazy build inside OnInitialized causes
            // no duplicate keys.
            this.InitializeControlRoles();
        }

        #endregion

        #region Properties

        private FormTemplateItem FormTemplate
        {
            // An as-cast, so this is null when DataObject is not a FormTemplateItem. Most members
            // read it without a null check.
            get { return this.DataObject as FormTemplateItem; }
        }
        public IWizardPage[] OtherMiniWizardPages
        {
            get { return _otherMiniWizardPages; }
            set { this._otherMiniWizardPages = value; }
        }
        public IModalWindow ParentWindow
        {
            get { return _parentWindow; }
            set { _parentWindow = value; }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The flag is set first so the guarded helpers below actually run. The text boxes receive
        /// blank fields before LoadData, so LoadData only has to overwrite the fields that hold
        /// stored values and then set the combo selection.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.Enabled = true;

            _isInitialized = true;

            Common.InitializeResources(this);

            this.btnFileBrowser.Content = Resource.btnBrowse;
            this.btnFormLibraryBrowser.Content = Resource.btnBrowse;
            this.btnContentTypeBrowser.Content = Resource.btnBrowse;

            this.cbiNetworkLocation.Content = Resource.cbiNetworkLocation;
            this.cbiSPFormLibrary.Content = Resource.cbiSPFormLibrary;
            this.cbiSPProjectSystem.Content = Resource.cbiProjectSystem;

            this.lblExternalFormTemplate.Content = Resource.lblExternalFormTemplate;

            // Must follow the _isInitialized assignment, because the method returns early while
            // the flag is still false.
            InitializeFormTemplateOpenFileDialog();
            InitializeK2TextboxControls();

            LoadData();


            // Uses the stored Location, not the combo selection. SetLocation has no item for
            // Connector, so only this call brings up the Connector controls for a stored Connector
            // template.
            ToggleLocationControls(FormTemplate.Location);
            OnSetPluginContext();
        }

        /// <summary>
        /// Points each location text box's dialogs at the wizard host window. Any exception is
        /// shown in a message box and reported to the wizard as a false result.
        /// </summary>
        protected override bool OnActivate()
        {
            try
            {
                this.txtSPSiteUrl.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                this.txtFormLibraryTitle.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                this.txtPath.ParentWindowHandle = this.Wizard.Host.WindowHandle;
                this.txtSPSiteUrl.ParentWindowHandle = this.Wizard.Host.WindowHandle;

                // A site URL whose design-time value is exactly empty is cleared, so the box
                // starts blank.
                if (txtSPSiteUrl.DesignTimeValue == string.Empty)
                {
                    this.txtSPSiteUrl.Clear();
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle,
                    ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves when the user leaves the page. SaveData returns at once if nothing changed since
        /// the last save, for example right after a successful OnValidate.
        /// </summary>
        protected override bool OnDeactivate()
        {
            try
            {
                SaveData();

                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle,
                    ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Input reaches FormTemplate only when ValidatePage passes. The finally block restores the
        /// cursor on success, on a false result and on an exception.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
            this.Wizard.Host.ChangeMouseCursorToWaiting();

            if (ValidatePage())
            {
                SaveData();

                return true;
            }
            else
                return false;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Adds the wizard as a context service to each of the four location text boxes and sets
        /// this page's help index.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();

            SharePoint.Common.Shared.AddContextService(this.txtPath, this.Wizard);
            SharePoint.Common.Shared.AddContextService(this.txtSPSiteUrl, this.Wizard);
            SharePoint.Common.Shared.AddContextService(this.txtFormLibraryTitle, this.Wizard);
            SharePoint.Common.Shared.AddContextService(this.txtContentTypeName,this.Wizard);

            this.PageHelpIndex = "02003";
        }

        /// <summary>
        /// Runs after loading and re-toggles controls from the current combo selection. Errors go
        /// to a message box, so loading itself never throws from here.
        /// </summary>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
			try
			{
            ToggleLocationControls(this.GetLocation());

            cboOriginalLocation.Focus();
            }
			catch (Exception ex)
			{
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Shared by all four text boxes. Any edit invalidates the last save, so the next SaveData
        /// writes the new values.
        /// </summary>
        private void location_TextChanged(object sender, TextChangedEventArgs e)
        {
            ResetHasSetDataObject();
        }

        /// <summary>
        /// Ignored until initialization completes. Otherwise it clears the save flag and the field
        /// errors, shows the controls for the newly selected item, and focuses that location's
        /// first input. The Connector item has no input to focus.
        /// </summary>
        private void cboOriginalLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            if (!_isInitialized)
                return;

            ResetHasSetDataObject();

            hideErrorControls();

            if (this.cbiNetworkLocation.IsSelected)
            {
                ToggleLocationControls(FormTemplateLocations.NetworkShare);
                this.txtPath.Focus();
            }
            else if (this.cbiSPFormLibrary.IsSelected)
            {
                ToggleLocationControls(FormTemplateLocations.SharePoint);
                this.txtSPSiteUrl.Focus();
            }
            else if (this.cbiSPProjectSystem.IsSelected)
            {
                ToggleLocationControls(FormTemplateLocations.Connector);
            }
            }
			catch (Exception ex)
			{
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, and only a true result changes anything. The chosen
        /// file replaces txtPath's field with a new K2Field that holds one ValueTypePart for the
        /// file path, so any earlier parts are discarded.
        /// </summary>
        private void btnFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            this.Wizard.Host.ChangeMouseCursorToWaiting();
			
			bool? result = _ofdFormTemplate.ShowDialog();
            if ((bool)result)
            {
                    this.HideK2Error(txtPath);
				
                    K2Field pathObject = new K2Field(this.FormTemplate);
                    pathObject.Parts.Add(new ValueTypePart(_ofdFormTemplate.FileName));
                    this.txtPath.K2Field = pathObject;
            }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(this.Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Errors appear beside the site URL box, because the library browser first checks that
        /// URL.
        /// </summary>
        private void btnFormLibraryBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            hideErrorControls();

            this.Wizard.Host.ChangeMouseCursorToWaiting();

            this.OpenSPFormLibraryBrowser();
            }
            catch (Exception ex)
            {
                this.ShowK2Error(this.txtSPSiteUrl, ex.Message);
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Errors appear beside the site URL box, the first field that OpenSPContentTypeBrowser
        /// checks.
        /// </summary>
        private void btnContentTypeBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            hideErrorControls();

            this.Wizard.Host.ChangeMouseCursorToWaiting();

            this.OpenSPContentTypeBrowser();
            }
            catch (Exception ex)
            {
                this.ShowK2Error(this.txtSPSiteUrl, ex.Message);
            }
            finally
            {
                this.Wizard.Host.ResetMouseCursor();
            }
        }

        private void btnTestSharePointURL_Click(Object sender, RoutedEventArgs e)
        {
            TestSharepointConnection();
        }

        #endregion

        #region Private Methods

        private void InitializeImages()
        {

        }

        /// <summary>
        /// Does nothing before initialization. The dialog starts in the user's Personal folder,
        /// accepts a single .xsn file, and restores the working directory when it closes.
        /// </summary>
        private void InitializeFormTemplateOpenFileDialog()
        {
            if (!_isInitialized)
                return;

            _ofdFormTemplate = new OpenFileDialog();
            _ofdFormTemplate.Title = Resource.labelOpenFileDialogTitle;
            _ofdFormTemplate.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _ofdFormTemplate.Filter = "InfoPath Form Templates (*.xsn)|*.xsn";
            _ofdFormTemplate.Multiselect = false;
            _ofdFormTemplate.RestoreDirectory = true;

        }

        private void InitializeK2TextboxControls()
        {
            // Limits each location box to literal values and artifact library parts.
            Type[] compatibleFieldPartTypes = { typeof(ValueTypePart), typeof(ArtifactLibraryFieldPart) };

            #region txtPath

            this.txtPath.AllowUserInput = true;
            // SingleField false lets each box hold a K2Field made of several parts. Each box gets
            // a blank K2Field tied to FormTemplate, a TextChanged hook that clears the save flag,
            // and its own context browser button.
            this.txtPath.SingleField = false;
            this.txtPath.TextChanged += location_TextChanged;
            this.txtPath.FieldPartFilter = compatibleFieldPartTypes;
            this.txtPath.K2Field = new K2Field(this.FormTemplate);
            this.txtPath.ContextBrowserButton = this.btnPathContextBrowser;

            #endregion

            #region txtSPSiteUrl

            this.txtSPSiteUrl.AllowUserInput = true;
            this.txtSPSiteUrl.SingleField = false;
            this.txtSPSiteUrl.TextChanged += location_TextChanged;
            this.txtSPSiteUrl.FieldPartFilter = compatibleFieldPartTypes;
            // Only the site URL box sets SharePointURL as the default type to select.
            this.txtSPSiteUrl.DefaultTypeToSelect = typeof(SharePointURL);
            this.txtSPSiteUrl.K2Field = new K2Field(this.FormTemplate);
            this.txtSPSiteUrl.ContextBrowserButton = this.btnSPSiteUrlContextBrowser;

            #endregion

            #region txtFormLibraryTitle

            this.txtFormLibraryTitle.AllowUserInput = true;
            this.txtFormLibraryTitle.SingleField = false;
            this.txtFormLibraryTitle.TextChanged += location_TextChanged;
            this.txtFormLibraryTitle.FieldPartFilter = compatibleFieldPartTypes;
            this.txtFormLibraryTitle.K2Field = new K2Field(this.FormTemplate);
            this.txtFormLibraryTitle.ContextBrowserButton = this.btnFormLibraryNameContextBrowser;

            #endregion

            #region txtContentTypeName

            this.txtContentTypeName.AllowUserInput = true;
            this.txtContentTypeName.SingleField = false;
            this.txtContentTypeName.TextChanged += location_TextChanged;
            this.txtContentTypeName.FieldPartFilter = compatibleFieldPartTypes;
            this.txtContentTypeName.K2Field = new K2Field(this.FormTemplate);
            this.txtContentTypeName.ContextBrowserButton = this.btnContentTypeNameContextBrowser;

            #endregion
         }

        /// <summary>
        /// Selects the stored location in the combo and copies only the stored fields that pass
        /// HasValidValue. Any other field keeps the blank K2Field set in
        /// InitializeK2TextboxControls. It then fills the external template list.
        /// </summary>
        private void LoadData()
        {

            this.SetLocation(this.FormTemplate.Location);

            if (FormTemplateItem.HasValidValue(FormTemplate.Path))
                this.txtPath.K2Field = FormTemplate.Path;

            if (FormTemplateItem.HasValidValue(FormTemplate.SPSiteUrl))
                this.txtSPSiteUrl.K2Field = this.FormTemplate.SPSiteUrl;

            if (FormTemplateItem.HasValidValue(FormTemplate.FormLibraryTitle))
                this.txtFormLibraryTitle.K2Field = this.FormTemplate.FormLibraryTitle;

            if (FormTemplateItem.HasValidValue(FormTemplate.ContentTypeName))
                this.txtContentTypeName.K2Field = this.FormTemplate.ContentTypeName;


            this.LoadExternalTemplates();
        }

        /// <summary>
        /// In Connector mode, the first external collection that holds the selected item's key
        /// copies that item's properties onto FormTemplate. Otherwise the location and every valid
        /// text box field are copied, and a box that is now empty leaves its earlier stored value
        /// in place. Both paths then reload the xsn and check its connections. If anything throws
        /// first, the flag stays false and the next call tries again.
        /// </summary>
        private void SaveData()
        {
            if (!_hasSetDataObject)
            {
                if (cboOriginalLocation.SelectedItem == this.cbiSPProjectSystem)
                {
                    foreach (FormTemplateCollection formTemplateCollection in FormTemplate.InfoPathProcessSettings.ExternalTemplates)
                    {
                        // The selected combo item's Tag is used as the lookup key into each
                        // collection.
                        String vinterface = ((ComboBoxItem)cboExternalTemplates.SelectedItem).Tag.ToString();
                        if (formTemplateCollection[vinterface] != null)
                        {
                            formTemplateCollection[vinterface].CopyPropertiesTo(FormTemplate);
                            break;
                        }
                    }
                }
                else
                {
                    this.FormTemplate.Location = this.GetLocation();

                    if (FormTemplateItem.HasValidValue(this.txtPath.K2Field))
                        this.FormTemplate.Path = this.txtPath.K2Field;

                    if (FormTemplateItem.HasValidValue(this.txtSPSiteUrl.K2Field))
                        this.FormTemplate.SPSiteUrl = this.txtSPSiteUrl.K2Field;

                    if (FormTemplateItem.HasValidValue(this.txtFormLibraryTitle.K2Field))
                        this.FormTemplate.FormLibraryTitle = this.txtFormLibraryTitle.K2Field;

                    if (FormTemplateItem.HasValidValue(this.txtContentTypeName.K2Field))
                        this.FormTemplate.ContentTypeName = this.txtContentTypeName.K2Field;
                }

                this.FormTemplate.InitializeXsn(true);

				Common.CheckIfFormTemplateHasInvalidConnections(this.Wizard.Host.WindowHandle, this.FormTemplate);

                _hasSetDataObject = true;
            }
        }

        private void ResetHasSetDataObject()
        {
            _hasSetDataObject = false;
        }

        /// <summary>
        /// Only the network and SharePoint items are handled here. Any other value, Connector
        /// included, selects the network item. Nothing happens before initialization.
        /// </summary>
        private void SetLocation(FormTemplateLocations value)
        {
            if (_isInitialized)
            {
                switch (value)
                {
                    case FormTemplateLocations.NetworkShare:

                        cbiNetworkLocation.IsSelected = true;
                        this.cbiSPFormLibrary.IsSelected = false;
                        break;

                    case FormTemplateLocations.SharePoint:

                        cbiNetworkLocation.IsSelected = false;
                        this.cbiSPFormLibrary.IsSelected = true;
                        break;

                    default:

                        cbiNetworkLocation.IsSelected = true;
                        this.cbiSPFormLibrary.IsSelected = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns NetworkShare before initialization or when neither the network nor the
        /// SharePoint item is selected. With the project-system item selected it therefore returns
        /// NetworkShare.
        /// </summary>
        private FormTemplateLocations GetLocation()
        {
            if (!_isInitialized)
                return FormTemplateLocations.NetworkShare;

            if (this.cbiNetworkLocation.IsSelected)
                return FormTemplateLocations.NetworkShare;

            if (this.cbiSPFormLibrary.IsSelected)
                return FormTemplateLocations.SharePoint;
            return FormTemplateLocations.NetworkShare;

        }

        /// <summary>
        /// The site URL must pass validation first. The dialog lists document libraries of the
        /// XMLForm template type and writes the choice into txtFormLibraryTitle. The dialog's
        /// credential cache is stored back so that any credentials entered carry over to later
        /// calls.
        /// </summary>
        private void OpenSPFormLibraryBrowser()
        {
            if (!Common.ValidateSPSiteUrl(this, this.txtSPSiteUrl, true, true, this.FormTemplate.Credentials))
                return;

            if (this.Wizard.Host == null)
                throw new Exception(Resource.errorSPBrowserNoHost);

            DialogWindow window = new DialogWindow(this.Wizard.Host);
            window.SiteURL = this.txtSPSiteUrl.K2Field;
            window.Type = BrowserType.DocumentLibraries;
            window.ListTemplateTypes = new SourceCode.SharePoint.WebServices.K2SPListTemplateType[] { SourceCode.SharePoint.WebServices.K2SPListTemplateType.XMLForm };
            window.ResultField = this.txtFormLibraryTitle;
            window.CredentialCache = this.FormTemplate.Credentials;
            window.BrowserTitle = Resource.spFormLibraryBrowserTitle;
            window.ShowDialog();
            this.FormTemplate.Credentials = window.CredentialCache;
        }

        /// <summary>
        /// Needs both a valid site URL and a valid library title. The library's design-time name is
        /// passed as ParentValue, and the chosen content type is written into txtContentTypeName.
        /// The credential cache is stored back on FormTemplate after the dialog closes.
        /// </summary>
        private void OpenSPContentTypeBrowser()
        {
            CredentialCache credentials = this.FormTemplate.Credentials;
            bool validFlag = Common.ValidateSPSiteUrl(this, this.txtSPSiteUrl, true, true, credentials);
            this.FormTemplate.Credentials = credentials;
            if (!validFlag)
                return;

            if(!Common.ValidateSPLibraryTitle(this, this.txtFormLibraryTitle, true))
                return;

            if (this.Wizard.Host == null)
                throw new Exception(Resource.errorSPBrowserNoHost);

            DialogWindow window = new DialogWindow(this.Wizard.Host);
            window.SiteURL = this.txtSPSiteUrl.K2Field;
            window.ParentValue = this.txtFormLibraryTitle.DesignTimeValue;
            window.Type = BrowserType.ContentTypes;
            window.ResultField = this.txtContentTypeName;
            window.CredentialCache = this.FormTemplate.Credentials;
            window.ShowDialog();
            this.FormTemplate.Credentials = window.CredentialCache;
        }

        /// <summary>
        /// A page that is not visible always passes. Otherwise the check depends on the location
        /// that GetLocation returns.
        /// </summary>
        private bool ValidatePage()
        {
            if (!this.Visible)
                return true;

            switch (this.GetLocation())
            {
                case FormTemplateLocations.NetworkShare:

                    return ValidateNetworkLocation();

                case FormTemplateLocations.SharePoint:

                    return ValidateSPFormLibraryLocation();

                default:

                    return true;
            }
        }

        private bool ValidateNetworkLocation()
        {
            // With the project-system item selected, GetLocation gives NetworkShare, but txtPath
            // is collapsed, so the page passes here.
            if (this.txtPath.Visibility != Visibility.Visible)
                return true;

            if (this.txtPath.IsEmpty)
            {
                this.ShowK2Error(txtPath, Resource.errorLocationEmpty);
                return false;
            }

            if (String.IsNullOrEmpty(this.txtPath.DesignTimeValue))
            {
                this.ShowK2Error(this.txtPath, Resource.errorDesignTimeValueEmpty);
                return false;
            }

            if (!this.txtPath.DesignTimeValue.StartsWith("http://")
                && !this.txtPath.DesignTimeValue.StartsWith("https://")
                && !System.IO.File.Exists(this.txtPath.DesignTimeValue))
            {
                this.ShowK2Error(this.txtPath, Resource.errorFileDoesNotExist);
                return false;
            }

            // The key combines the location with the trimmed path. A template with the same key
            // fails the check only if it is another item already in FormTemplates. Re-validating
            // the current item with the same path passes.
            string itemKeyPrevious = FormTemplateItem.GetKey(this.GetLocation(), this.txtPath.DesignTimeValue.Trim());
            bool hasSameKey = (FormTemplateItem.CompareKey(this.FormTemplate, itemKeyPrevious) == 0);
            bool inList = this.FormTemplate.InfoPathProcessSettings.FormTemplates.Contains(itemKeyPrevious);

            if (!hasSameKey && inList)
            {
                this.ShowK2Error(txtPath, Resource.errorFormTemplateExistsInList);
                return false;
            }

            var result1 = DialogResult.None;
            HttpStatusCode status = HttpStatusCode.Unused;
            // Example: the first attempt returns 401, and the credentials dialog returns OK, so
            // the loop repeats with the updated cache. The second attempt succeeds and sets status
            // to Continue, which ends the loop and returns true. A Cancel, any other HTTP status,
            // or a non-web exception fails at once with the message on txtPath.
            do
            {
                try
                {
                    SourceCode.Workflow.Design.InfoPath.FormTemplate.NetworkLocation.Validate(this.txtPath.DesignTimeValue.Trim(), this.FormTemplate.Credentials, true);
                    result1 = DialogResult.None;
                    status = HttpStatusCode.Continue;
                }
                catch (WebException exc)
                {
                    HttpWebResponse response = exc.Response as HttpWebResponse;
                    // A WebException without an HTTP response, such as a connection failure,
                    // becomes Unused and is handled as an ordinary failure.
                    status = (response != null) ? response.StatusCode : HttpStatusCode.Unused;
                    if (status == HttpStatusCode.Unauthorized)
                    {
                        result1 = Credentials.GetCorrectCredentials(this.txtPath.DesignTimeValue.Trim(), this.FormTemplate.Credentials, exc.Response as HttpWebResponse);
                        if (result1 == DialogResult.Cancel)
                        {
                            this.ShowK2Error(this.txtPath, exc.Message);
                            return false;
                        }
                    }
                    else
                    {
                        this.ShowK2Error(txtPath, exc.Message);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    this.ShowK2Error(this.txtPath, ex.Message);
                    return false;
                }
            } while (result1 == DialogResult.OK && status == HttpStatusCode.Unauthorized);

            return true;
        }

        private bool ValidateSPFormLibraryLocation()
        {
            // Skipped only when both the site URL and the library title are hidden.
            if ((this.txtSPSiteUrl.Visibility != Visibility.Visible)
                && (this.txtFormLibraryTitle.Visibility != Visibility.Visible))
                    return true;

            // All three field checks run even after one fails, so each bad field shows its own
            // error in the same pass.
            bool flag = true;

            CredentialCache credentials = null;
            bool validFlag = Common.ValidateSPSiteUrl(this, this.txtSPSiteUrl, true, false, credentials);
            if (!validFlag)
                flag = false;

            validFlag = Common.ValidateSPLibraryTitle(this, this.txtFormLibraryTitle, true);
            if (!validFlag)
                flag = false;

            validFlag = Common.ValidateSPContentTypeName(this, this.txtContentTypeName, true);
            if (!validFlag)
                flag = false;

            if (!flag)
                return flag;

            var result = DialogResult.None;
            HttpStatusCode status = HttpStatusCode.Unused;
            do
            {
                try
                {
                    // Resolves the template path from the site, library and content type. The same
                    // duplicate-key rule as for network paths is applied to this path before the
                    // full Validate call.
                    string path = SourceCode.Workflow.Design.InfoPath.FormTemplate.SPFormLibraryLocation.GetPath(this.txtSPSiteUrl.DesignTimeValue.Trim(),
                        this.txtFormLibraryTitle.DesignTimeValue.Trim(), this.txtContentTypeName.DesignTimeValue.Trim(),
                        this.FormTemplate.Credentials);

                    result = DialogResult.None;
                    status = HttpStatusCode.Continue;

                    string itemKey = FormTemplateItem.GetKey(this.GetLocation(), path);
                    bool hasSameKey = (FormTemplateItem.CompareKey(this.FormTemplate, itemKey) == 0);

                    bool inList = this.FormTemplate.InfoPathProcessSettings.FormTemplates.Contains(itemKey);

                    if (!hasSameKey && inList)
                    {
                        this.ShowK2Error(this.txtFormLibraryTitle, Resource.errorFormTemplateExistsInList);
                        return false;
                    }

                    SourceCode.Workflow.Design.InfoPath.FormTemplate.SPFormLibraryLocation.Validate(this.txtSPSiteUrl.DesignTimeValue.Trim(),
                        this.txtFormLibraryTitle.DesignTimeValue.Trim(), this.txtContentTypeName.DesignTimeValue.Trim(), this.FormTemplate.Credentials, null);

                    result = DialogResult.None;
                    status = HttpStatusCode.Continue;
                }
                catch (WebException exc)
                {
                    HttpWebResponse response = exc.Response as HttpWebResponse;
                    status = (response != null) ? response.StatusCode : HttpStatusCode.Unused;
                    if (status == HttpStatusCode.Unauthorized)
                    {
                        result = Credentials.GetCorrectCredentials(this.txtSPSiteUrl.DesignTimeValue.Trim(), this.FormTemplate.Credentials, exc.Response as HttpWebResponse);
                        if (result == DialogResult.Cancel)
                        {
                            this.ShowK2Error(this.txtSPSiteUrl, exc.Message);
                            return false;
                        }
                    }
                    else
                    {
                        // A non-401 error whose message contains "library" in any letter case is
                        // shown on the library title box. Any other error is shown on the site URL
                        // box.
                        if (exc.Message.ToLower().Contains("library"))
                            this.ShowK2Error(this.txtFormLibraryTitle, exc.Message);
                        else
                            this.ShowK2Error(this.txtSPSiteUrl, exc.Message);

                        return false;
                    }
                }
                catch (Exception ex)
                {
                    this.ShowK2Error(this.txtSPSiteUrl, ex.Message);
                    return false;
                }
            } while (result == DialogResult.OK && status == HttpStatusCode.Unauthorized);

            return flag;
        }

        /// <summary>
        /// Returns the same FormTemplateItem instance that this page edits.
        /// </summary>
        public FormTemplateItem GetUpdatedData()
        {
            try
            {
                return this.FormTemplate;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Toggles the visibility of the proper controls based on the given location.
        /// </summary>
        private void ToggleLocationControls(FormTemplateLocations location)
        {
            if (!_isInitialized)
                return;

            // The single-argument constructor does not build controlRoles, so it is built here on
            // first use.
            if (this.controlRoles == null)
                this.InitializeControlRoles();

            switchControls(location);
            // Only the Connector location sends true to the parent window. Every other location
            // sends false.
            switchToProjectSystem(location == FormTemplateLocations.Connector);
        }

        private void switchToProjectSystem(bool flag)
        {
            if (this.ParentWindow != null)
            {
                this.ParentWindow.SetWizardState(flag);
            }
        }

        /// <summary>
        /// Example: with SharePoint selected, the 12 SharePoint controls become visible, while the
        /// 4 network controls and the 2 Connector controls collapse.
        /// </summary>
        private void switchControls(FormTemplateLocations location)
        {
            foreach (KeyValuePair<Control, FormTemplateLocations> pair in this.controlRoles)
                pair.Key.Visibility = (pair.Value == location) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Each box has its own try, so a failure on one does not stop the others from being
        /// cleared. The content type box is not included.
        /// </summary>
        private void hideErrorControls()
        {
            try
            {
                this.HideK2Error(this.txtPath);
            }
            catch { }

            try
            {
                this.HideK2Error(this.txtSPSiteUrl);
            }
            catch { }

            try
            {
                this.HideK2Error(this.txtFormLibraryTitle);
            }
            catch { }
        }

        /// <summary>
        /// Uses the site URL's design-time value and the shared credential cache.
        /// </summary>
        private void TestSharepointConnection()
        {
            WizardHelper.TestConnection(this.Wizard, txtSPSiteUrl.DesignTimeValue, this.FormTemplate.Credentials);
        }


        /// <summary>
        /// Builds a new dictionary on every call, so a second call replaces the map rather than
        /// adding duplicate keys to it.
        /// </summary>
        private void InitializeControlRoles()
        {
            this.controlRoles = new Dictionary<Control, FormTemplateLocations>();

            // Network Share Connection
            this.AddControlRoles(FormTemplateLocations.NetworkShare,
                this.lblLocation, this.txtPath, this.btnPathContextBrowser, this.btnFileBrowser);

            // SharePoint Connection
            this.AddControlRoles(FormTemplateLocations.SharePoint,
                this.lblSPSiteUrl, this.txtSPSiteUrl, this.btnSPSiteUrlContextBrowser,
                this.lblFormLibraryName, this.txtFormLibraryTitle, this.btnFormLibraryNameContextBrowser,
                this.btnFormLibraryBrowser, this.lblContentTypeName, this.txtContentTypeName,
                this.btnContentTypeNameContextBrowser, this.btnContentTypeBrowser, this.btnTestSharePointURL);

            // Project System Connection
            this.AddControlRoles(FormTemplateLocations.Connector,
                this.lblExternalFormTemplate, this.cboExternalTemplates);
        }


        /// <summary>
        /// Dictionary.Add throws if the same control is listed twice, in one group or across
        /// groups.
        /// </summary>
        private void AddControlRoles(FormTemplateLocations location, params Control[] controls)
        {
            foreach (Control c in controls)
                this.controlRoles.Add(c, location);
        }

        /// <summary>
        /// Appends, for each external collection, its templates labelled as process name then
        /// template name. With no collections, a single placeholder text item is added instead.
        /// </summary>
        private void LoadExternalTemplates()
        {
            if (FormTemplate.InfoPathProcessSettings.ExternalTemplates.Count > 0)
            {
                foreach (FormTemplateCollection col in FormTemplate.InfoPathProcessSettings.ExternalTemplates)
                {
                    Common.PopulateFormTemplates(col, this.cboExternalTemplates, 0, 0, false,
                        delegate(FormTemplateItem i) { return string.Format("{0} - {1}", col.Parent.Process.Name, i.Name); }, true);
                }
            }
            else
            {
                ComboBoxItem newItem = new ComboBoxItem();
                newItem.Content = "No Templates available";
                this.cboExternalTemplates.Items.Add(newItem);
            }
        }

        #endregion

    }
}
