/*
 * Drives a wizard page that collects the SharePoint site URL for an event, plus either a list or a
 * content type depending on the definition's action type. Activation runs InitializePageContent,
 * which sets control visibility, loads resources, attaches the field textboxes to the wizard
 * context and loads values from the definition's CurrentItem and DesignTimeValues. Design-time
 * values are held in three private K2Field fields; validation helpers and the design-time dialog
 * receive them by ref and may replace them. SaveData writes them back to the definition only when
 * OnValidate finds all checks passing. The browse buttons validate the site first, then open a
 * browser dialog that puts the chosen item straight into the matching textbox.
 */
namespace SourceCode.Workflow.Wizards.SharePoint.Events.MiniWizardPages
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Web;
    using System.Windows.Controls;
    using SourceCode.Framework;
    using SourceCode.Framework.Configuration;
    using SourceCode.SharePoint.WebServices;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Common.SharePoint.Events;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.XmlHelpers;
    using SourceCode.Workflow.Wizards.SharePoint.Browser;
    using SourceCode.Workflow.Wizards.SharePoint.Common;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Workflow.WizardFramework.Localization;
    using SourceCode.Hosting.Client.BaseAPI;
    using System.Security;
    using System.Globalization;
    using System.Security.Principal;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ConnectionSettings.xaml
    /// </summary>
    public partial class ConnectionSettingsPage : WizardPage
    {
        #region Members

        /// <summary>
        /// Cached wizard reference; the PropertyWizard getter overwrites it with this.Wizard
        /// whenever that is set.
        /// </summary>
        private PropertyWizard _propertyWizard;
        private WizardData _wizardData;
        private ResManager _resMngr;

        /// <summary>
        /// Cast with "as", so it yields null if DataObject is some other type; nearly every method
        /// here dereferences it without a null check.
        /// </summary>
        private SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition PropertyWizardDefinition
        {
            get { return base.DataObject as SourceCode.Workflow.Design.SharePoint.Events.EventsPropertyWizardDefinition; }
        }

        /// <summary>
        /// Holds the design-time dialog most recently created by a click on the setup link; a fresh
        /// one is built on each click.
        /// </summary>
        private K2SPDialog _K2SPDialog;

        /// <summary>
        /// Working copies of the design-time values, read from the definition in LoadData, possibly
        /// replaced through ref by validation calls and the design-time dialog, and written back
        /// only in SaveData.
        /// </summary>
        private K2Field _designtimeSiteURL;
        private K2Field _designtimeListTitle;
        private K2Field _designtimeContentType;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Only event wiring happens here; the textboxes get their K2Field values later, in
        /// LoadData, once the page is activated.
        /// </summary>
        public ConnectionSettingsPage(SourceCode.Framework.PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            this.InitializeComponent();
            this.PageHelpIndex = "03003";

            _wizardData = wizardData;

            // Every edit to one of the three textboxes clears any error shown on that same
            // textbox.
            this.txtSiteURL.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtSiteURL_TextChanged);
            this.txtList.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtList_TextChanged);
            this.txtContentType.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtContentType_TextChanged);

            btnList.Click += new RoutedEventHandler(btnList_OnClick);
            btnContentType.Click += new RoutedEventHandler(btnContentType_OnClick);

            // The link text comes from shared resources; clicking the link opens the design-time
            // values dialog, and the hover handlers switch to a hand cursor.
            txbSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
            txbSetupDesignTimeValues.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(txbSetupDesignTimeValues_MouseLeftButtonUp);
            txbSetupDesignTimeValues.MouseEnter += new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseEnter);
            txbSetupDesignTimeValues.MouseLeave += new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseLeave);

            btnTestSiteURL.Click += new RoutedEventHandler(btnTestSiteURL_Click);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The Main Wizard
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            // Prefers the page's own Wizard and caches it; the value from the setter is used only
            // while Wizard is null, and the getter throws if neither is available.
            get
            {
                if (_propertyWizard == null && this.Wizard == null)
                    throw new NullReferenceException("PropertyWizard cannot be null.");

                if (this.Wizard != null)
                    _propertyWizard = this.Wizard;

                return (_propertyWizard);
            }
            set { _propertyWizard = value; }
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

        /// <summary>
        /// Gets the Resource Manager.
        /// </summary>
        /// <value>The Resource Manager.</value>
        public ResManager ResMngr
        {
            get
            {
                // Created lazily on first access and disposed in Dispose.
                if (_resMngr == null)
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Events.EventsResources");

                return _resMngr;
            }
        }

        /// <summary>
        /// Gets the CultureInfo object.
        /// </summary>
        /// <value>Culture Info object.</value>
        public CultureInfo CI
        {
            // Read fresh from the current thread on every call rather than cached.
            get { return CultureInfo.CurrentUICulture; }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Baseline design-time value captured in LoadData for the field matching the action type;
        /// OnValidate compares against it to decide whether the list or content type changed.
        /// </summary>
        private string _currentValue = "";

        #endregion Event Handlers

        #region Page LifeCycle

        /// <summary>
        /// Both this and OnActivate run InitializePageContent, so the page re-reads the definition
        /// each time it is shown and overwrites whatever the textboxes held.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializePageContent();
        }

        protected override bool OnActivate()
        {
            this.InitializePageContent();
            return true;
        }

        /// <summary>
        /// Leaving the page saves nothing; the definition is updated only by SaveData from
        /// OnValidate, plus the site URL copy made by the content type browse button.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return true;
        }

        /// <summary>
        /// bReturn is true when a check has failed. All three checks run even after an earlier
        /// failure so each invalid field shows its own error; for example, an invalid site with a
        /// valid list sets bReturn, skips SaveData and returns false.
        /// </summary>
        protected override bool OnValidate()
        {
            bool bReturn = false;

            // Validate the SharePoint Site field
            if (!this.IsValidSite(false))
                bReturn = true;
            
            if (!this.IsValidList())
                bReturn = true;

            if (!this.IsValidContentType())
                bReturn = true;

            // Saving is all-or-nothing: the design-time copies and textbox fields reach the
            // definition only if every check passed.
            if (!bReturn)
                this.SaveData();

            // This change check runs whether or not validation passed. For ContentTypeChanged it
            // compares the content type's design-time value with the baseline; for both list
            // action types it compares the list's. Other action types, including ListItemDeleted,
            // never set the flag.
            if(PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged && _currentValue != txtContentType.DesignTimeValue)
                EventsWizard.ListChanged = true;
            else if (PropertyWizardDefinition.ActionType == ActionTypes.ListItemChanged && _currentValue !=  txtList.DesignTimeValue)
                EventsWizard.ListChanged = true;
            else if (PropertyWizardDefinition.ActionType == ActionTypes.ListFieldChanged && _currentValue != txtList.DesignTimeValue)
                EventsWizard.ListChanged = true;

            // Inverts the failure flag, so the wizard may move on only when no check failed.
            return !bReturn;
        }

        #endregion Page LifeCycle

        #region Logic

        /// <summary>
        /// Design-time copies are taken first, then visibility is set, then the textboxes are
        /// filled from CurrentItem when it exists. The baseline is read from the textboxes
        /// afterwards, so it reflects the loaded fields.
        /// </summary>
        private void LoadData()
        {
            _designtimeSiteURL = PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL;
            _designtimeListTitle = PropertyWizardDefinition.DesignTimeValues.DesignTimeList;
            _designtimeContentType = PropertyWizardDefinition.DesignTimeValues.DesignTimeContentType;

            this.ShowHideControls();

            if (PropertyWizardDefinition.CurrentItem != null)
            {
                this.txtSiteURL.K2Field = PropertyWizardDefinition.CurrentItem.SiteURL;
                this.txtList.K2Field = PropertyWizardDefinition.CurrentItem.List;
                this.txtContentType.K2Field = PropertyWizardDefinition.CurrentItem.ContentType;
            }

            // Records the starting value of whichever field the action type uses; OnValidate
            // compares against it later.
            if(PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged)
                _currentValue = txtContentType.DesignTimeValue;
            else if (PropertyWizardDefinition.ActionType == ActionTypes.ListItemChanged)
                _currentValue = txtList.DesignTimeValue;
            else if (PropertyWizardDefinition.ActionType == ActionTypes.ListFieldChanged)
                _currentValue = txtList.DesignTimeValue;
        }

        /// <summary>
        /// CurrentItem is dereferenced without a check, so it must be non-null whenever validation
        /// succeeds.
        /// </summary>
        private void SaveData()
        {
            PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL = _designtimeSiteURL;
            PropertyWizardDefinition.DesignTimeValues.DesignTimeList = _designtimeListTitle;
            PropertyWizardDefinition.DesignTimeValues.DesignTimeContentType = _designtimeContentType;

            PropertyWizardDefinition.CurrentItem.SiteURL = txtSiteURL.K2Field;
            PropertyWizardDefinition.CurrentItem.List = txtList.K2Field;
            PropertyWizardDefinition.CurrentItem.ContentType = txtContentType.K2Field;
        }


        /// <summary>
        /// A validation helper evaluates the site textbox and may replace _designtimeSiteURL
        /// through ref. A result other than OK shows the empty-value message when the textbox has
        /// no design-time value and the exception message otherwise. Success refreshes the
        /// design-time link, which reads the definition's values rather than the private copies.
        /// </summary>
        private bool IsValidSite(bool pingURL)
        {
            string errorMessageSiteURL = ResMngr.GetString("lblSiteUrlEmpty");
            string exceptionMessageSiteURL = ResMngr.GetString("lblSiteUrlException");
    
            using (SharePointValidation sharepointValidation = new SharePointValidation(this.PropertyWizard.Host, PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
            {
                if (sharepointValidation.EvaluateDesignTimeSharePointSite(this.txtSiteURL, ref _designtimeSiteURL, true) != ModalWindowButtonTypes.OK)
                {
                    if (txtSiteURL.DesignTimeValue == string.Empty)
                        this.ShowK2Error(this.txtSiteURL, errorMessageSiteURL);
                    else
                        this.ShowK2Error(this.txtSiteURL, exceptionMessageSiteURL);
                    return false;
                }

            }
            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// The list is checked only for ListItemChanged and ListFieldChanged; every other action
        /// type, including ListItemDeleted, which still shows the list controls, passes straight
        /// through. The helper may replace both the site and list design-time copies through ref.
        /// </summary>
        private bool IsValidList()
        {
            string errorMessageList = "The List cannot be empty.";
            string exceptionMessageList = "The List is invalid or does not exist.";

            if(PropertyWizardDefinition.ActionType == ActionTypes.ListItemChanged || PropertyWizardDefinition.ActionType == ActionTypes.ListFieldChanged)
            {
                using(SharePointValidation sharepointValidation = new SharePointValidation(this.PropertyWizard.Host, PropertyWizardDefinition, this.WizardData.GlobalCredentialCache))
                {
                    if (sharepointValidation.EvaluateDesignTimeSharePointList(this.txtSiteURL.K2Field, ref this._designtimeSiteURL, this.txtList.K2Field, ref this._designtimeListTitle, true, BrowserType.AllLists) != ModalWindowButtonTypes.OK)
                    {
                        if(txtList.DesignTimeValue == string.Empty)
                            this.ShowK2Error(this.txtList, errorMessageList);
                        else
                            this.ShowK2Error(this.txtList, exceptionMessageList);
                        return false;
                    }
                }
            }
            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// Checked only for ContentTypeChanged. The site comes from the definition's
        /// CurrentItem.SiteURL rather than the textbox, so it reflects the last saved or browsed
        /// value. A non-OK result marks an error and fails the check.
        /// </summary>
        private bool IsValidContentType()
        {
            string errorMessageContentType = "";
            string exceptionMessageContentType = "";
            
            if (PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged)
            {
                using (SharePointValidation sharepointValidation = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                {
                    if (sharepointValidation.EvaluateDesignTimeSharePointContentType(PropertyWizardDefinition.CurrentItem.SiteURL, ref _designtimeSiteURL, this.txtContentType.K2Field, ref this._designtimeContentType, true, BrowserType.ContentTypes) != ModalWindowButtonTypes.OK)
                    {
                        this.ShowK2Error(this.txtList, errorMessageContentType);
                        return false;
                    }
                }
            }

            CheckDesignTimeValuesForLink();
            return true;
        }

        /// <summary>
        /// Only show the link to design time fields if at least one of the K2Field has a value.
        /// Otherwise hide the link to design time fields.
        /// </summary>
        private void CheckDesignTimeValuesForLink()
        {
            // The link stays visible while any one of the definition's three design-time values
            // has at least one part. For example, a site URL with one part and an empty list and
            // content type still shows it; all three empty collapses and disables it.
            if (PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL.Parts.Count == 0 &&
                PropertyWizardDefinition.DesignTimeValues.DesignTimeList.Parts.Count == 0 &&
                PropertyWizardDefinition.DesignTimeValues.DesignTimeContentType.Parts.Count == 0)
            {
                this.txbSetupDesignTimeValues.Visibility = Visibility.Collapsed;
                this.txbSetupDesignTimeValues.IsEnabled = false;
            }
            else
            {
                this.txbSetupDesignTimeValues.Visibility = Visibility.Visible;
                this.txbSetupDesignTimeValues.IsEnabled = true;
            }
        } 

        /// <summary>
        /// Order matters: LoadData calls ShowHideControls, which overrides part of what
        /// ToggleListOrContentType set. The link check runs last so it sees the freshly loaded
        /// design-time values.
        /// </summary>
        private void InitializePageContent()
        {
            this.ToggleListOrContentType();
            this.InitializeResources();
            this.InitializeK2Controls();
            this.LoadData();
            this.CheckDesignTimeValuesForLink();
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the hidden group keeps its layout space. It also
        /// sets the context buttons, which ShowHideControls leaves alone.
        /// </summary>
        internal void ToggleListOrContentType()
        {
            if (PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged)
            {
                this.txbContentType.Visibility = Visibility.Visible;
                this.btnContentType.Visibility = Visibility.Visible;
                this.txtContentType.Visibility = Visibility.Visible;
                this.btnContentTypeContextButton.Visibility = Visibility.Visible;

                this.txbList.Visibility = Visibility.Hidden;
                this.btnList.Visibility = Visibility.Hidden;
                this.txtList.Visibility = Visibility.Hidden;
                this.btnListContextButton.Visibility = Visibility.Hidden;
            }
            else
            {
                this.txbContentType.Visibility = Visibility.Hidden;
                this.btnContentType.Visibility = Visibility.Hidden;
                this.txtContentType.Visibility = Visibility.Hidden;
                this.btnContentTypeContextButton.Visibility = Visibility.Hidden;

                this.txbList.Visibility = Visibility.Visible;
                this.btnList.Visibility = Visibility.Visible;
                this.txtList.Visibility = Visibility.Visible;
                this.btnListContextButton.Visibility = Visibility.Visible;
            }
        }

        private void InitializeResources()
        {
            this.ResMngr.InitializeResources(this);
        }

        private void InitializeK2Controls()
        {
            // Only these part types are accepted in the three textboxes; Textbox_AddingFieldPart
            // adds a further rejection of workflow context parts.
            Type[] validPartTypes = { typeof(ValueTypePart), typeof(ArtifactLibraryFieldPart), };

            // Should use the parent wizard if available
            if (this.Wizard == null)
            {
                // In this branch PropertyWizard falls back to the value given through its setter,
                // and its getter throws if that was never set.
                Shared.AddContextService(this.txtSiteURL, this.PropertyWizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL));
                Shared.AddContextService(this.txtList, this.PropertyWizard);
                Shared.AddContextService(this.txtContentType, this.PropertyWizard);
            }
            else
            {
                Shared.AddContextService(this.txtSiteURL, this.Wizard, typeof(SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL));
                Shared.AddContextService(this.txtList, this.Wizard);
                Shared.AddContextService(this.txtContentType, this.Wizard);
            }

            // All three textboxes receive identical settings and part restrictions.
            Shared.SetK2TextboxProperties(this.txtSiteURL, true, validPartTypes);
            Shared.SetK2TextboxProperties(this.txtList, true, validPartTypes);
            Shared.SetK2TextboxProperties(this.txtContentType, true, validPartTypes);

            // Setup context menu
            this.txtSiteURL.ContextBrowserButton = this.btnSiteContextButton;
            // Each field's context menu opens from its own button beside it, and every part added
            // through it goes through the same filter.
            this.txtSiteURL.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);

            this.txtList.ContextBrowserButton = this.btnListContextButton;
            this.txtList.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);
           

            this.txtContentType.ContextBrowserButton = this.btnContentTypeContextButton;
            this.txtContentType.AddingFieldPart += new AddingPartHandler(this.Textbox_AddingFieldPart);
        }

        /// <summary>
        /// Everything is hidden first, then one group is shown. ListItemDeleted shows the list
        /// group like the two list-change types, ContentTypeChanged shows the content type group,
        /// and any other type leaves both hidden. The context buttons are not touched here.
        /// </summary>
        private void ShowHideControls()
        {
            this.txbList.Visibility = Visibility.Hidden;
            this.txtList.Visibility = Visibility.Hidden;
            this.btnList.Visibility = Visibility.Hidden;

           
            this.txbContentType.Visibility = Visibility.Hidden;
            this.txtContentType.Visibility = Visibility.Hidden;
            this.btnContentType.Visibility = Visibility.Hidden;


            if (PropertyWizardDefinition.ActionType == ActionTypes.ListFieldChanged || PropertyWizardDefinition.ActionType == ActionTypes.ListItemChanged || PropertyWizardDefinition.ActionType == ActionTypes.ListItemDeleted)
            {
                this.txbList.Visibility = Visibility.Visible;
                this.txtList.Visibility = Visibility.Visible;
                this.btnList.Visibility = Visibility.Visible;
            }
            else if (PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged)
            {
                this.txbContentType.Visibility = Visibility.Visible;
                this.txtContentType.Visibility = Visibility.Visible;
                this.btnContentType.Visibility = Visibility.Visible;
            }
           
        }

        /// <summary>
        /// Document library sources map to the document library browser; every other source type
        /// maps to the plain list browser.
        /// </summary>
        private BrowserType CheckBrowserType()
        {
            if (PropertyWizardDefinition.CurrentItem.EventSourceType == K2SPObjectType.DocumentLibrary)
                return BrowserType.DocumentLibraries;
            else
                return BrowserType.Lists;
        }

        /// <summary>
        /// Returning false rejects the part, so workflow context parts can't be added to these
        /// fields; all other parts are accepted.
        /// </summary>
        private bool Textbox_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is WorkflowContextFieldPart)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Reloads the definition's values and puts focus in the site textbox with its text
        /// selected, ready to be overtyped.
        /// </summary>
        private void ConnectionSettingsPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.LoadData();
            this.txtSiteURL.SelectAll();
            this.txtSiteURL.Focus();
        }

        #endregion Logic

        #region Event Handling

        void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            // Tests the site URL's design-time value with the shared credential cache, not the
            // runtime field.
            WizardHelper.TestConnection(this.PropertyWizard, this.txtSiteURL.DesignTimeValue, this._wizardData.GlobalCredentialCache);
        }

        /// <summary>
        /// Shows a wait cursor, reset in finally even on errors. After the site validates, the
        /// textbox's site field is copied into CurrentItem before the dialog opens, so the
        /// definition changes even if the page is later cancelled. Any exception is shown as an
        /// error on the site textbox.
        /// </summary>
        private void btnContentType_OnClick(object sender, System.EventArgs e)
        {
            this.PropertyWizard.Host.ChangeMouseCursorToWaiting();

            DialogWindow browserDialog = null;
            try
            {
                if (this.IsValidSite(true))
                {
                    browserDialog = this.NewDialog();

                    this.PropertyWizardDefinition.CurrentItem.SiteURL = this.txtSiteURL.K2Field;
                    browserDialog.Type = BrowserType.ContentTypes;

                    using (SharePointValidation sharepointValidation = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                    {
                        // The site is resolved from the definition's own design-time site value,
                        // not from the page's private copy.
                        browserDialog.SiteURL = sharepointValidation.GetSharePointSite(this.PropertyWizardDefinition.CurrentItem.SiteURL, this.PropertyWizardDefinition.DesignTimeValues.DesignTimeSiteURL);
                    }
                    browserDialog.CredentialCache = this.WizardData.GlobalCredentialCache;
                    browserDialog.ResultField = this.txtContentType;
                    // The chosen content type is written straight into txtContentType through
                    // ResultField.
                    browserDialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.ShowK2Error(this.txtSiteURL, ex.Message);
            }
            finally
            {
                this.PropertyWizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// In advanced mode the dialog is hosted by PropertyWizard's host; otherwise it uses
        /// this.Wizard.Host directly, which requires Wizard to be set.
        /// </summary>
        private DialogWindow NewDialog()
        {
            DialogWindow browserDialog = null;
            if (this.PropertyWizardDefinition.RunAdvancedMode)
                browserDialog = new DialogWindow(this.PropertyWizard.Host);
            else
                browserDialog = new DialogWindow(this.Wizard.Host);

            browserDialog.CancelClicked += new EventHandler(browserDialog_CancelClicked);
            browserDialog.OKClicked += new EventHandler(browserDialog_OKClicked);
            return browserDialog;
        }

        /// <summary>
        /// Same flow as the content type button, but the site is resolved from the textbox and the
        /// page's private design-time copy, and CurrentItem is left alone.
        /// </summary>
        private void btnList_OnClick(object sender, System.EventArgs e)
        {
            this.PropertyWizard.Host.ChangeMouseCursorToWaiting();

            DialogWindow browserDialog = null;

            try
            {
                if (this.IsValidSite(true))
                {
                    browserDialog = this.NewDialog();

                    browserDialog.Type = BrowserType.AllLists;

                    using (SharePointValidation sharepointValidation = new SharePointValidation(this.WizardData.GlobalCredentialCache))
                    {
                        browserDialog.SiteURL = sharepointValidation.GetSharePointSite(this.txtSiteURL, this._designtimeSiteURL);
                    }
                    // Hidden lists and external lists are kept out of the browser, and the
                    // selected object is returned and written straight into txtList.
                    browserDialog.ViewHidden = false;
                    browserDialog.ReturnSelectedObject = true;
                    browserDialog.CredentialCache = this.WizardData.GlobalCredentialCache;
                    browserDialog.ResultField = this.txtList;
                    browserDialog.ExcludeExternalLists = true;
                    browserDialog.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                this.ShowK2Error(this.txtSiteURL, ex.Message);
            }
            finally
            {
                this.PropertyWizard.Host.ResetMouseCursor();
            }
        }

        /// <summary>
        /// Both dialog handlers are empty; the selection reaches the page only through the dialog's
        /// ResultField.
        /// </summary>
        private void browserDialog_OKClicked(object sender, EventArgs e)
        {
        }

        private void browserDialog_CancelClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears the error on whichever textbox raised the event, so a corrected field stops
        /// showing a stale message.
        /// </summary>
        private void txtSiteURL_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.HideK2Error(sender);
        }

        private void txtList_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.HideK2Error(sender);
        }

        private void txtContentType_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.HideK2Error(sender);
        }

        #endregion Event Handling    
    
        #region Design Time Values dialog

        private void txbSetupDesignTimeValues_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void txbSetupDesignTimeValues_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.txbSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// laneLabel is a null local standing in for the slot this action type does not use: the
        /// list slot for content types, the content type slot otherwise. The dialog may replace the
        /// private design-time copies through ref; they reach the definition only via SaveData.
        /// </summary>
        void txbSetupDesignTimeValues_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            K2Field laneLabel = null;

            if (PropertyWizardDefinition.ActionType == ActionTypes.ContentTypeChanged)
            {

                _K2SPDialog = new K2SPDialog(PropertyWizard.Host, WizardData.GlobalCredentialCache);
                _K2SPDialog.Show(ref _designtimeSiteURL, ref laneLabel, ref _designtimeContentType, BrowserType.ContentTypes);
            }
            else
            {
                _K2SPDialog = new K2SPDialog(PropertyWizard.Host,WizardData.GlobalCredentialCache);
                _K2SPDialog.Show(ref _designtimeSiteURL, ref _designtimeListTitle, ref laneLabel, BrowserType.AllLists);
            }

        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Event unsubscription, control disposal and nulling run only when disposing is true. The
        /// private design-time fields, wizard references and resource manager are cleared in both
        /// cases before the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.txtSiteURL != null)
                {
                    this.txtSiteURL.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.txtSiteURL_TextChanged);
                    this.txtSiteURL.Dispose();
                    this.txtSiteURL = null;
                }

                if (this.txtList != null)
                {
                    this.txtList.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.txtList_TextChanged);
                    this.txtList.Dispose();
                    this.txtList = null;
                }

                if (this.txtContentType != null)
                {
                    this.txtContentType.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.txtContentType_TextChanged);
                    this.txtContentType.Dispose();
                    this.txtContentType = null;
                }

                if (this.btnList != null)
                {
                    this.btnList.Click -= new System.Windows.RoutedEventHandler(this.btnList_OnClick);
                    this.btnList = null;
                }

                if (this.btnContentType != null)
                {
                    this.btnContentType.Click -= new System.Windows.RoutedEventHandler(this.btnContentType_OnClick);
                    this.btnContentType = null;
                }

                if (this.txbSetupDesignTimeValues != null)
                {
                    this.txbSetupDesignTimeValues.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(this.txbSetupDesignTimeValues_MouseLeftButtonUp);
                    this.txbSetupDesignTimeValues.MouseEnter -= new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseEnter);
                    this.txbSetupDesignTimeValues.MouseLeave -= new System.Windows.Input.MouseEventHandler(this.txbSetupDesignTimeValues_MouseLeave);
                    this.txbSetupDesignTimeValues = null;
                }

                if (this.btnTestSiteURL != null)
                {
                    this.btnTestSiteURL.Click -= new System.Windows.RoutedEventHandler(this.btnTestSiteURL_Click);
                    this.btnTestSiteURL = null;
                }

                // The resource manager is disposed only if it was ever created through ResMngr.
                if (this._resMngr != null)
                    this._resMngr.Dispose();

                // Remaining named controls are dropped; some were already nulled above, which is
                // harmless.
                this.grdMain = null;
                this.btnList = null;
                this.btnListContextButton = null;
                this.btnSiteContextButton = null;
                this.pageConnectionSettings = null;
                this.txtContentType = null;
                this.txbContentType = null;
                this.txbList = null;
                this.txbSetupDesignTimeValues = null;
                this.txbSPSiteURL = null;
                this.btnContentTypeContextButton = null;
            }

            this._designtimeSiteURL = null;
            this._designtimeListTitle = null;
            this._designtimeContentType = null;
            this._wizardData = null;
            this._propertyWizard = null;
            this._resMngr = null;
            this._K2SPDialog = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
