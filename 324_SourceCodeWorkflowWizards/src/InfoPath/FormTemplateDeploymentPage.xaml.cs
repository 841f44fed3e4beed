/*
 * Lets the user choose where an InfoPath form template is published: a file path (network
 * location) or a SharePoint site plus form library, with extra options for how the library uses
 * the form. OnInitialized loads the values of the FormTemplateItem into the text boxes and
 * selectors, and SaveData writes them back when the page is left or passes validation. The
 * selected location decides which group of controls is visible and which validator runs. The
 * _isInitialized flag and the _isPre2007Form flag are shared by most helpers: the first blocks
 * work before setup is done, and the second hides options that an older form format cannot use.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.InfoPath;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.SharePoint.WebServices;
using Resource = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource;

namespace SourceCode.Workflow.Wizards.InfoPath
{
    #region class FormTemplateDeploymentPage

    public partial class FormTemplateDeploymentPage : WizardPage
    {
        #region Fields

        /// <summary>
        /// Set only in OnInitialized; handlers and helpers that check it do nothing until then,
        /// because WPF can raise selection and Checked events while InitializeComponent is still
        /// building the controls.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Created lazily by InitializeFormTemplateOpenFileDialog, which runs only after
        /// _isInitialized is true.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog _ofdFormTemplate;
        private DialogWindow _browserDialog;
        /// <summary>
        /// Computed in LoadData; SetOpenFormOption and ToggleOpenFormOptions read it, so they give
        /// correct results only after LoadData has set it.
        /// </summary>
        private bool _isPre2007Form;
        private InfoPathProcessPropertyWizardDefinition _ipPropWizDefinition;

        /// <summary>
        /// These start as empty fields and are replaced in LoadData with the design-time values
        /// stored in the template's process settings.
        /// </summary>
        private K2Field _designtimeSiteURL = new K2Field();
        private K2Field _designtimeListTitle = new K2Field();
        private K2Field _designtimeContentType = new K2Field();

        #endregion Fields

        #region Constructors

        public FormTemplateDeploymentPage(FormTemplateItem dataObject)
            : base(dataObject)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wizard is assigned before InitializeComponent because OnInitialized, which runs at the
        /// end of InitializeComponent, calls OnSetPluginContext and that uses Wizard.
        /// </summary>
        public FormTemplateDeploymentPage(FormTemplateItem dataObject, PropertyWizard baseWizard)
            : base(dataObject)
        {
            if (baseWizard == null)
            {
                throw new ArgumentNullException("baseWizard");
            }
            Wizard = baseWizard;
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The "as" cast yields null when DataObject is not a FormTemplateItem, so every use below
        /// assumes the page was built with one.
        /// </summary>
        private FormTemplateItem FormTemplate
        {
            get
            {
                return DataObject as FormTemplateItem;
            }
        }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// The order matters here. _isInitialized must be true before the dialog and control
        /// helpers run, because they return early otherwise. The text boxes get their filters
        /// before LoadData fills them, and ToggleLocationControls must follow LoadData so that it
        /// sees the loaded location and the pre-2007 flag.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Enabled = true;
            _isInitialized = true;
            Common.InitializeResources(this);
            btnFileBrowser.Content = Resource.btnBrowse;
            btnFormLibraryBrowser.Content = Resource.btnBrowse;
            cbiNetworkLocation.Content = Resource.cbiNetworkLocation;
            cbiSPFormLibrary.Content = Resource.cbiSPFormLibrary;
            cbiOpenWithBrowser.Content = Resource.cbiOpenWithBrowser;
            cbiOpenWithClient.Content = Resource.cbiOpenWithClient;
            cbiOpenWithBrowserIfNoClient.Content = Resource.cbiOpenWithBrowserIfNoClient;
            InitializeFormTemplateOpenFileDialog();
            InitializeK2TextboxControls();
            LoadData();
            ToggleLocationControls(FormTemplate.DeploymentLocation);
            CheckDesignTimeValuesForLink();
            OnSetPluginContext();
            txtSPSiteUrl.Focus();
        }

        /// <summary>
        /// The window handles are assigned here, not at construction, because Wizard.Host is used
        /// only once the page is shown; any failure is reported and blocks activation by returning
        /// false.
        /// </summary>
        protected override bool OnActivate()
        {
            try
            {
                txtSPSiteUrl.ParentWindowHandle = Wizard.Host.WindowHandle;
                txtPath.ParentWindowHandle = Wizard.Host.WindowHandle;
                txtFormLibraryTitle.ParentWindowHandle = Wizard.Host.WindowHandle;
                // When the site URL has no design-time value, the box is cleared so no partial or
                // stale content remains.
                if (txtSPSiteUrl.DesignTimeValue == string.Empty)
                {
                    txtSPSiteUrl.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Leaving the page always saves, even without validation; returning false keeps the user
        /// on the page if saving throws.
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
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Data is saved only when the page is valid, so invalid input never reaches the
        /// FormTemplateItem through this path.
        /// </summary>
        protected override bool OnValidate()
        {
            try
            {
                bool isValid = ValidatePage();
                if (isValid)
                {
                    SaveData();
                }
                return isValid;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
                return false;
            }
        }

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            Shared.AddContextService(txtPath, Wizard);
            Shared.AddContextService(txtSPSiteUrl, Wizard);
            Shared.AddContextService(txtFormLibraryTitle, Wizard);
            PageHelpIndex = "02004";
        }

        #endregion Overrides

        #region Event Handlers

        /// <summary>
        /// The location is read from the combo box, which LoadData has already set. Focus is queued
        /// at Background priority so it is applied after the page finishes loading and layout,
        /// instead of being lost during it.
        /// </summary>
        private void WizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleLocationControls(GetLocation());
                txtPath.Dispatcher.BeginInvoke(DispatcherPriority.Background, new FocusHandler(WizardHelper.SetFocus), txtPath);
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// Errors from the location that was shown before are cleared first, so switching modes
        /// leaves no stale error markers on hidden boxes.
        /// </summary>
        private void cboPublishLocation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }
                HideErrorControls();
                if (cbiNetworkLocation.IsSelected)
                {
                    ToggleLocationControls(FormTemplateLocations.NetworkLocation);
                    txtPath.Focus();
                }
                else if (cbiSPFormLibrary.IsSelected)
                {
                    ToggleLocationControls(FormTemplateLocations.SharePointFormLibrary);
                    txtSPSiteUrl.Focus();
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        /// <summary>
        /// The wait cursor is reset in finally, so it is restored whether the dialog returns OK, is
        /// cancelled or throws.
        /// </summary>
        private void btnFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Wizard.Host.ChangeMouseCursorToWaiting();
                if (_ofdFormTemplate.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    HideK2Error(txtPath);
                    // A new field holding a single value part with the chosen file name replaces
                    // whatever text or parts the path box held before.
                    K2Field pathField = new K2Field(FormTemplate);
                    pathField.Parts.Add(new ValueTypePart(_ofdFormTemplate.FileName));
                    txtPath.K2Field = pathField;
                }
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Errors here are shown next to the site URL box instead of in a message window, because
        /// most failures come from reaching the site.
        /// </summary>
        private void btnFormLibraryBrowser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HideErrorControls();
                Wizard.Host.ChangeMouseCursorToWaiting();
                OpenSharePointBrowser();
            }
            catch (Exception ex)
            {
                ShowK2Error(txtSPSiteUrl, ex.Message);
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// The two radio buttons are kept mutually exclusive by hand: checking one clears the
        /// other. The guard skips this while the controls are still being built.
        /// </summary>
        private void radAddAsLibraryTemplate_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }
                radAddAsContentType.IsChecked = false;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        private void radAddAsContentType_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitialized)
                {
                    return;
                }
                radAddAsLibraryTemplate.IsChecked = false;
            }
            catch (Exception ex)
            {
                Common.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, ex.Message);
            }
        }

        private void btnTestSharePointURL_Click(object sender, RoutedEventArgs e)
        {
            TestSharepointConnection();
        }

        #endregion Event Handlers

        #region Private Methods

        /// <summary>
        /// CheckFileExists is false so the user can name a template file that does not exist yet.
        /// AddExtension with DefaultExt appends ".xsn" when the typed name has no extension.
        /// </summary>
        private void InitializeFormTemplateOpenFileDialog()
        {
            if (!_isInitialized)
            {
                return;
            }
            _ofdFormTemplate = new System.Windows.Forms.OpenFileDialog();
            _ofdFormTemplate.Title = Resource.labelOpenFileDialogTitle;
            _ofdFormTemplate.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _ofdFormTemplate.Filter = "InfoPath Form Templates (*.xsn)|*.xsn";
            _ofdFormTemplate.Multiselect = false;
            _ofdFormTemplate.RestoreDirectory = true;
            _ofdFormTemplate.DefaultExt = ".xsn";
            _ofdFormTemplate.CheckFileExists = false;
            _ofdFormTemplate.AddExtension = true;
        }

        /// <summary>
        /// All three boxes share one part filter that allows plain values and artifact-library
        /// fields, and each starts with an empty field bound to the form template. LoadData later
        /// replaces these fields with the stored ones.
        /// </summary>
        private void InitializeK2TextboxControls()
        {
            Type[] partFilter = new Type[] { typeof(ValueTypePart), typeof(ArtifactLibraryFieldPart) };

            txtPath.AllowUserInput = true;
            txtPath.SingleField = false;
            txtPath.FieldPartFilter = partFilter;
            txtPath.K2Field = new K2Field(FormTemplate);
            txtPath.ContextBrowserButton = btnPathContextBrowser;

            txtSPSiteUrl.AllowUserInput = true;
            txtSPSiteUrl.SingleField = false;
            txtSPSiteUrl.FieldPartFilter = partFilter;
            // The site URL box additionally preselects the SharePointURL type when the user
            // browses for a value.
            txtSPSiteUrl.DefaultTypeToSelect = typeof(SharePointURL);
            txtSPSiteUrl.K2Field = new K2Field(FormTemplate);
            txtSPSiteUrl.ContextBrowserButton = btnSPSiteUrlContextBrowser;

            txtFormLibraryTitle.AllowUserInput = true;
            txtFormLibraryTitle.SingleField = false;
            txtFormLibraryTitle.FieldPartFilter = partFilter;
            txtFormLibraryTitle.K2Field = new K2Field(FormTemplate);
            txtFormLibraryTitle.ContextBrowserButton = btnFormLibraryNameContextBrowser;
        }

        private void LoadData()
        {
            _designtimeSiteURL = FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeSiteURL;
            _designtimeListTitle = FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeList;
            _designtimeContentType = FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeContentType;
            // The flag is true only when an XSN is open and its format version, cast to int, is
            // below 2; without an open XSN it stays false.
            _isPre2007Form = FormTemplate.HasOpenXsn && (int)FormTemplate.Xsn.FormatVersion < 2;

            SetLocation(FormTemplate.DeploymentLocation);
            txtPath.K2Field = FormTemplate.DeploymentPath;
            txtSPSiteUrl.K2Field = FormTemplate.DeploymentSPSiteUrl;
            txtFormLibraryTitle.K2Field = FormTemplate.DeploymentFormLibraryTitle;

            // Exactly one radio button is checked on load; its Checked handler clears the other.
            if (FormTemplate.AddAsContentType)
            {
                radAddAsContentType.IsChecked = true;
            }
            else
            {
                radAddAsLibraryTemplate.IsChecked = true;
            }

            // Runs after _isPre2007Form is set, so an older form is forced to the client-only
            // option whatever was stored.
            SetOpenFormOption(FormTemplate.OpenAsWebPage, FormTemplate.DeployBrowserEnable);
            ToggleOpenFormOptions();
        }

        /// <summary>
        /// SaveData reverses LoadData: the location, the three fields and the content-type choice
        /// are copied back to the template.
        /// </summary>
        private void SaveData()
        {
            FormTemplate.DeploymentLocation = GetLocation();
            FormTemplate.DeploymentPath = txtPath.K2Field;
            FormTemplate.DeploymentSPSiteUrl = txtSPSiteUrl.K2Field;
            FormTemplate.DeploymentFormLibraryTitle = txtFormLibraryTitle.K2Field;
            FormTemplate.AddAsContentType = radAddAsContentType.IsChecked.Value;

            // DeployBrowserEnable is false for the client-only option and true for either browser
            // option, and is left unchanged if none is selected. OpenAsWebPage is true only for
            // the always-browser option. For example, "browser if no client" saves
            // DeployBrowserEnable true and OpenAsWebPage false, which SetOpenFormOption maps back
            // to the same item.
            if (cbiOpenWithClient.IsSelected)
            {
                FormTemplate.DeployBrowserEnable = false;
            }
            else if (cbiOpenWithBrowserIfNoClient.IsSelected || cbiOpenWithBrowser.IsSelected)
            {
                FormTemplate.DeployBrowserEnable = true;
            }
            FormTemplate.OpenAsWebPage = cbiOpenWithBrowser.IsSelected;
        }

        /// <summary>
        /// Any value other than NetworkLocation, including unknown enum values, selects the
        /// SharePoint form library.
        /// </summary>
        private void SetLocation(FormTemplateLocations value)
        {
            if (!_isInitialized)
            {
                return;
            }
            switch (value)
            {
                case FormTemplateLocations.NetworkLocation:
                    cbiNetworkLocation.IsSelected = true;
                    return;
                case FormTemplateLocations.SharePointFormLibrary:
                default:
                    cbiSPFormLibrary.IsSelected = true;
                    return;
            }
        }

        /// <summary>
        /// Checks run in priority order: a pre-2007 form always opens in the client, then
        /// open-as-web-page wins over web-enabled. Only when both flags are false is the client
        /// option chosen.
        /// </summary>
        private void SetOpenFormOption(bool openWithBrowser, bool webEnableForm)
        {
            if (!_isInitialized)
            {
                return;
            }
            if (_isPre2007Form)
            {
                cbiOpenWithClient.IsSelected = true;
                return;
            }
            if (openWithBrowser)
            {
                cbiOpenWithBrowser.IsSelected = true;
                return;
            }
            if (webEnableForm)
            {
                cbiOpenWithBrowserIfNoClient.IsSelected = true;
                return;
            }
            cbiOpenWithClient.IsSelected = true;
        }

        /// <summary>
        /// Before initialization, and for any selection other than network location, the SharePoint
        /// form library is reported. This matches the default in SetLocation.
        /// </summary>
        private FormTemplateLocations GetLocation()
        {
            if (!_isInitialized)
            {
                return FormTemplateLocations.SharePointFormLibrary;
            }
            if (cbiNetworkLocation.IsSelected)
            {
                return FormTemplateLocations.NetworkLocation;
            }
            return FormTemplateLocations.SharePointFormLibrary;
        }

        /// <summary>
        /// A page that is not visible counts as valid, so hidden pages never block the wizard.
        /// </summary>
        private bool ValidatePage()
        {
            if (!Visible)
            {
                return true;
            }
            switch (GetLocation())
            {
                case FormTemplateLocations.NetworkLocation:
                    return ValidateNetworkLocation();
                case FormTemplateLocations.SharePointFormLibrary:
                default:
                    return ValidateSharePointFormLibraryLocation();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: no value, no design-time value, then
        /// a missing directory. HTTP and HTTPS paths skip the directory check. For example,
        /// "C:\Forms\Leave.xsn" passes only if "C:\Forms" exists.
        /// </summary>
        private bool ValidateNetworkLocation()
        {
            if (txtPath.Visibility != Visibility.Visible)
            {
                return true;
            }
            if (txtPath.IsEmpty)
            {
                ShowK2Error(txtPath, Resource.errorLocationEmpty);
                return false;
            }
            if (string.IsNullOrEmpty(txtPath.DesignTimeValue))
            {
                ShowK2Error(txtPath, Resource.errorDesignTimeValueEmpty);
                return false;
            }
            if (!txtPath.DesignTimeValue.StartsWith("http://") && !txtPath.DesignTimeValue.StartsWith("https://") && !Directory.Exists(Path.GetDirectoryName(txtPath.DesignTimeValue)))
            {
                ShowK2Error(txtPath, Resource.errorDirectoryDoesNotExist);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both validators always run, even after the first fails, so the user sees errors on the
        /// site URL box and the library title box together.
        /// </summary>
        private bool ValidateSharePointFormLibraryLocation()
        {
            if (txtSPSiteUrl.Visibility != Visibility.Visible && txtFormLibraryTitle.Visibility != Visibility.Visible)
            {
                return true;
            }

            bool isValid = true;
            CredentialCache credentials = null;

            bool result = Common.ValidateSPSiteUrl(this, txtSPSiteUrl, true, false, credentials);
            if (!result)
            {
                isValid = false;
            }

            result = Common.ValidateSPLibraryTitle(this, txtFormLibraryTitle, true);
            if (!result)
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// For SharePoint, MakeVisibleSPLocationControls first shows every SharePoint control.
        /// ToggleOpenFormOptions then hides the content-type and open-option controls again for a
        /// pre-2007 form, so these two calls must keep this order.
        /// </summary>
        private void ToggleLocationControls(FormTemplateLocations location)
        {
            if (!_isInitialized)
            {
                return;
            }
            switch (location)
            {
                case FormTemplateLocations.NetworkLocation:
                    MakeVisibleNetworkLocationControls();
                    CollapseSPLocationControls();
                    txtPath.Focus();
                    return;
                case FormTemplateLocations.SharePointFormLibrary:
                default:
                    CollapseNetworkLocationControls();
                    MakeVisibleSPLocationControls();
                    ToggleOpenFormOptions();
                    txtSPSiteUrl.Focus();
                    return;
            }
        }

        private void MakeVisibleNetworkLocationControls()
        {
            lblLocation.Visibility = Visibility.Visible;
            txtPath.Visibility = Visibility.Visible;
            btnPathContextBrowser.Visibility = Visibility.Visible;
            btnFileBrowser.Visibility = Visibility.Visible;
        }

        private void CollapseNetworkLocationControls()
        {
            lblLocation.Visibility = Visibility.Collapsed;
            txtPath.Visibility = Visibility.Collapsed;
            btnPathContextBrowser.Visibility = Visibility.Collapsed;
            btnFileBrowser.Visibility = Visibility.Collapsed;
        }

        private void MakeVisibleSPLocationControls()
        {
            lblSPSiteUrl.Visibility = Visibility.Visible;
            txtSPSiteUrl.Visibility = Visibility.Visible;
            btnSPSiteUrlContextBrowser.Visibility = Visibility.Visible;
            lblFormLibraryName.Visibility = Visibility.Visible;
            txtFormLibraryTitle.Visibility = Visibility.Visible;
            btnFormLibraryNameContextBrowser.Visibility = Visibility.Visible;
            btnFormLibraryBrowser.Visibility = Visibility.Visible;
            radAddAsLibraryTemplate.Visibility = Visibility.Visible;
            radAddAsContentType.Visibility = Visibility.Visible;
            lblDefaultItemOpen.Visibility = Visibility.Visible;
            cboDefaultItemOpen.Visibility = Visibility.Visible;
            btnTestSharePointURL.Visibility = Visibility.Visible;
        }

        private void CollapseSPLocationControls()
        {
            lblSPSiteUrl.Visibility = Visibility.Collapsed;
            txtSPSiteUrl.Visibility = Visibility.Collapsed;
            btnSPSiteUrlContextBrowser.Visibility = Visibility.Collapsed;
            lblFormLibraryName.Visibility = Visibility.Collapsed;
            txtFormLibraryTitle.Visibility = Visibility.Collapsed;
            btnFormLibraryNameContextBrowser.Visibility = Visibility.Collapsed;
            btnFormLibraryBrowser.Visibility = Visibility.Collapsed;
            radAddAsLibraryTemplate.Visibility = Visibility.Collapsed;
            radAddAsContentType.Visibility = Visibility.Collapsed;
            lblDefaultItemOpen.Visibility = Visibility.Collapsed;
            cboDefaultItemOpen.Visibility = Visibility.Collapsed;
            btnTestSharePointURL.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This decides the final visibility of the radio buttons and the open-option selector,
        /// overriding what MakeVisibleSPLocationControls set.
        /// </summary>
        private void ToggleOpenFormOptions()
        {
            if (!_isInitialized)
            {
                return;
            }
            if (_isPre2007Form)
            {
                radAddAsContentType.Visibility = Visibility.Collapsed;
                radAddAsLibraryTemplate.Visibility = Visibility.Collapsed;
                lblDefaultItemOpen.Visibility = Visibility.Collapsed;
                cboDefaultItemOpen.Visibility = Visibility.Collapsed;
                return;
            }
            radAddAsContentType.Visibility = Visibility.Visible;
            radAddAsLibraryTemplate.Visibility = Visibility.Visible;
            lblDefaultItemOpen.Visibility = Visibility.Visible;
            cboDefaultItemOpen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each box is cleared in its own try block, so a failure on one still lets the others be
        /// cleared; any exceptions are ignored.
        /// </summary>
        private void HideErrorControls()
        {
            try
            {
                HideK2Error(txtPath);
            }
            catch
            {
            }
            try
            {
                HideK2Error(txtSPSiteUrl);
            }
            catch
            {
            }
            try
            {
                HideK2Error(txtFormLibraryTitle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The browser dialog opens only when the site check passes; otherwise IsValidSite has
        /// already marked the site URL box. The dialog is given the site field, the credentials and
        /// txtFormLibraryTitle as its result field. It is disposed and the reference cleared once
        /// ShowDialog returns.
        /// </summary>
        private void OpenSharePointBrowser()
        {
            CredentialCache credentials = FormTemplate.Credentials;
            FormTemplate.Credentials = credentials;
            Wizard.Host.ChangeMouseCursorToWaiting();
            try
            {
                if (IsValidSite(true, credentials))
                {
                    _browserDialog = new DialogWindow(Wizard.Host);
                    _browserDialog.Type = BrowserType.DocumentLibraries;
                    _browserDialog.ListTemplateTypes = new K2SPListTemplateType[] { K2SPListTemplateType.XMLForm };
                    _browserDialog.SiteURL = txtSPSiteUrl.K2Field;
                    _browserDialog.CredentialCache = FormTemplate.Credentials;
                    _browserDialog.ResultField = txtFormLibraryTitle;
                    _browserDialog.BrowserTitle = Resource.spFormLibraryBrowserTitle;
                    _browserDialog.ShowDialog();
                    _browserDialog.Dispose();
                    _browserDialog = null;
                }
            }
            catch (Exception ex)
            {
                // Failures are shown on the site URL box and not passed up, so the caller's own
                // catch does not see them.
                ShowK2Error(txtSPSiteUrl, ex.Message);
            }
            finally
            {
                Wizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Any failure message from the validation object is shown on the site URL box before false
        /// is returned.
        /// </summary>
        private bool IsValidSite(bool pingURL, CredentialCache credCache)
        {
            SharePointValidation validation = new SharePointValidation(Wizard.Host, _ipPropWizDefinition, credCache);
            bool isSite = validation.IsSite(txtSPSiteUrl);
            if (!isSite)
            {
                ShowK2Error(txtSPSiteUrl, validation.ErrorMessage);
            }
            return isSite;
        }

        /// <summary>
        /// The link to set up design-time values is shown and enabled if any of the three
        /// design-time fields has at least one part, and hidden and disabled only when all three
        /// are empty.
        /// </summary>
        private void CheckDesignTimeValuesForLink()
        {
            if (FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeSiteURL.Parts.Count == 0
                && FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeList.Parts.Count == 0
                && FormTemplate.InfoPathProcessSettings.DesignTimeValues.DesignTimeContentType.Parts.Count == 0)
            {
                txbSetupDesignTimeValues.Visibility = Visibility.Collapsed;
                txbSetupDesignTimeValues.IsEnabled = false;
                return;
            }
            txbSetupDesignTimeValues.Visibility = Visibility.Visible;
            txbSetupDesignTimeValues.IsEnabled = true;
        }

        /// <summary>
        /// The URL is reformatted before the test, so the connection is tried with the normalized
        /// design-time value and not the raw text.
        /// </summary>
        private void TestSharepointConnection()
        {
            HideErrorControls();
            GetFormattedUri();
            WizardHelper.TestConnection(Wizard, txtSPSiteUrl.DesignTimeValue, FormTemplate.Credentials);
        }

        /// <summary>
        /// The site URL box is replaced with the formatted field returned by StandardValidation.
        /// </summary>
        private void GetFormattedUri()
        {
            string errorMessage;
            txtSPSiteUrl.K2Field = StandardValidation.GetFormattedUri(txtSPSiteUrl, out errorMessage);
        }

        #endregion Private Methods
    }

    #endregion class FormTemplateDeploymentPage
}
