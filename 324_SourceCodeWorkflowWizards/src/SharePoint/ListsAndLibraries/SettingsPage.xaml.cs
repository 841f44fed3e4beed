/*
 * This wizard page lets the user choose a SharePoint site and, depending on the selected action,
 * either a list to update or delete or a field to receive a list name (GoTo). The site and list
 * textboxes and their buttons are built in code and placed into grdMain. On activation the layout
 * is rebuilt when the action differs from the one it was last built for; otherwise the textboxes
 * are refilled from the event item. Validation checks the site, and for Update and Delete also the
 * list, through SharePointValidation, which can also replace the design-time site and list values
 * kept on the wizard definition. On deactivation the textbox fields are written back to the event
 * item, the list template name is resolved if the browse dialog picked a list, and for GoTo the
 * first part of the list field is recorded as type, scope, name and XPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.SharePoint.ListsAndLibraries;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Browser;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using SourceCode.Workflow.Wizards.SharePoint.Common.SiteSelect;

namespace SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries
{
    #region Code Behind
    /// <summary>
    ///   Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : global::SourceCode.Workflow.WizardFramework.WizardPage
    {
        #region Private Vars
        private PropertyWizard _propertyWizard = null;
        private ResManager _resMngr;
        /// <summary>
        /// Action the layout was last built for. It starts as None, so the first activation
        /// rebuilds the page unless the selected action is also None.
        /// </summary>
        private ActionTypes _state = ActionTypes.None;
        /// <summary>
        /// These controls are created here rather than in XAML; InitPageLayout adds them to grdMain
        /// and can remove and re-add them when the action changes.
        /// </summary>
        private K2TextBox _k2TxtSPSiteURL = new K2TextBox();
        private K2TextBox _k2TxtSPList = new K2TextBox();
        private Button _btnSPSiteURL = new Button();
        private Button _btnSPList = new Button();
        private Label _lblList = new Label();
        private Button _btnBrowse = new Button();
        private WizardData _wizardData;
        private string _errorMessage = "";
        /// <summary>
        /// Both flags are reset to true at the start of OnValidate, set to false by failed checks,
        /// and combined by IsValidPage.
        /// </summary>
        private bool _validSiteURL = true;
        private bool _validList = true;
        private SharePointValidation _sharePointValidation;
        private ListAndLibraryWizardDefinition _listAndLibraryWizardDefintion;
        /// <summary>
        /// While the host was null at the last build, SharePointValidation is rebuilt on every
        /// access, so an instance made before the host existed is replaced once it does.
        /// </summary>
        private bool _isSPValidationHostNull = true;
		private bool _browserDialogCanceled;
        private DialogWindow _browserDialog;
        /// <summary>
        /// Scratch fields for by-ref validation calls; the definition's properties cannot be passed
        /// by ref, so their values are copied here, passed in, and written back afterwards.
        /// </summary>
        private K2Field _tmpK2Field;
        private K2Field _tmpDesignTimeSite;
        private K2Field _tmpDesignTimeDocLib;
        #endregion
        #region Properties

        /// <summary>
        /// Prefers the base Wizard whenever it is set, casting and caching it; otherwise returns
        /// the stored value. It throws only when both are null.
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
                    _propertyWizard = (PropertyWizard)Wizard;
                }
                return _propertyWizard;
            }
            set
            {
                _propertyWizard = value;
            }
        }

        public ListAndLibraryEvent Event
        {
            get
            {
                return DataObject as ListAndLibraryEvent;
            }
        }

        /// <summary>
        /// Expects DataObject to be a ListAndLibraryEvent; any other object makes this access
        /// throw.
        /// </summary>
        public ListAndLibraryEventItem EventItem
        {
            get
            {
                return (DataObject as ListAndLibraryEvent).EventItem;
            }
        }

        /// <summary>
        /// Created on first use and disposed in Dispose.
        /// </summary>
        public ResManager ResMngr
        {
            get
            {
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.ListsAndLibraries.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public System.Globalization.CultureInfo CI
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentUICulture;
            }
        }

        public WizardData WizardData
        {
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        /// <summary>
        /// Example: the first access with no host sets the flag to true, so the next access builds
        /// a new instance; once it is built with a host, the flag is false and the instance is
        /// reused. WizardData must already be set, because its credential cache is passed in.
        /// </summary>
        public SharePointValidation SharePointValidation
        {
            get
            {
                if (_sharePointValidation == null || _isSPValidationHostNull)
                {
                    _isSPValidationHostNull = PropertyWizard.Host == null;
                    _sharePointValidation = new SharePointValidation(PropertyWizard.Host, DataObject, _wizardData.GlobalCredentialCache);
                }
                return _sharePointValidation;
            }
            set { _sharePointValidation = value; }
        }
        #endregion

        /// <summary>
        /// DataObject comes from base(obj), so Event and its wizard definition can be read before
        /// wizardData is stored.
        /// </summary>
        public SettingsPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            this.InitializeComponent();
            _listAndLibraryWizardDefintion = Event.WizardDefinition as ListAndLibraryWizardDefinition;
            _wizardData = wizardData;
            this.lblSetupDesignTimeValues.MouseDown += new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
            this.Loaded += new System.Windows.RoutedEventHandler(this.SettingsPage_Loaded);
            this.btnTestSiteURL.Click += new RoutedEventHandler(this.btnTestSiteURL_Click);
            this._btnBrowse.Click += new RoutedEventHandler(this._btnBrowse_Click);
        }

        /// <summary>
        /// Registers context services for both textboxes; only the site textbox gets the
        /// SharePointURL service type.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializeResources();
            if (PropertyWizard != null)
            {
                Shared.AddContextService(this._k2TxtSPSiteURL, PropertyWizard, typeof(SharePointURL));
                Shared.AddContextService(this._k2TxtSPList, PropertyWizard);
            }
        }

        /// <summary>
        /// A full rebuild is needed only when the action changed, because the label text, the
        /// browse button and the list textbox settings all depend on it; otherwise only the field
        /// values are reloaded.
        /// </summary>
        protected override bool OnActivate()
        {
            if (!_listAndLibraryWizardDefintion.SelectedAction.Equals(_state))
            {
                this.InitPage();
            }
            else
            {
                PopulatePage();
            }
            return true;
        }

        /// <summary>
        /// Saves both textbox fields to the event item before the optional lookup and the GoTo
        /// descriptors below.
        /// </summary>
        protected override bool OnDeactivate()
        {
            EventItem.SPSiteURL = this._k2TxtSPSiteURL.K2Field;
            EventItem.SPList = this._k2TxtSPList.K2Field;

            if (_browserDialog != null && _browserDialog.SelectedList != null)
            {
                // Resolves the site the same way the browse dialog was given it, so it looks up
                // the same site the user browsed.
                using (Lists lists = new Lists(SharePointValidation.GetSharePointSite(_k2TxtSPSiteURL, _listAndLibraryWizardDefintion.DesignTimeSiteURL).DesignTimeValue))
                {
                    _listAndLibraryWizardDefintion.SelectedListName = lists.GetListTemplateFromBaseTemplate(_browserDialog.SelectedList.BaseTemplate.ToString(), false, this.WizardData.GlobalCredentialCache).Name;
                }
            }

            // For GoTo, the four list-name descriptors are always cleared and then refilled from
            // the first part of the list field. If the field is empty, or its first part is
            // neither exactly a DataFieldPart nor exactly an XmlFieldPart, they stay empty. Only
            // XML fields also record an XPath.
            if (_listAndLibraryWizardDefintion.SelectedAction.Equals(ActionTypes.GoTo))
            {
                EventItem.ListNameFieldType.Parts.Clear();
                EventItem.ListNameFieldScope.Parts.Clear();
                EventItem.ListNameFieldName.Parts.Clear();
                EventItem.ListNameFieldXPath.Parts.Clear();


                if (!_k2TxtSPList.IsEmpty && _k2TxtSPList.K2Field.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                {
                    EventItem.ListNameFieldType.Parts.Add(new ValueTypePart(Workflow.Common.K2FieldTypes.DataField.ToString()));
                    EventItem.ListNameFieldScope.Parts.Add(new ValueTypePart((_k2TxtSPList.K2Field.Parts[0] as DataFieldPart).Scope));
                    EventItem.ListNameFieldName.Parts.Add(new ValueTypePart((_k2TxtSPList.K2Field.Parts[0] as DataFieldPart).DataFieldName));
                }
                else if (!_k2TxtSPList.IsEmpty && _k2TxtSPList.K2Field.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                {
                    EventItem.ListNameFieldType.Parts.Add(new ValueTypePart(Workflow.Common.K2FieldTypes.XMLField.ToString()));
                    EventItem.ListNameFieldScope.Parts.Add(new ValueTypePart((_k2TxtSPList.K2Field.Parts[0] as XmlFieldPart).Scope));
                    EventItem.ListNameFieldName.Parts.Add(new ValueTypePart((_k2TxtSPList.K2Field.Parts[0] as XmlFieldPart).XmlFieldName));
                    EventItem.ListNameFieldXPath.Parts.Add(new ValueTypePart((_k2TxtSPList.K2Field.Parts[0] as XmlFieldPart).XPath));
                }
            }
            return true;
        }

        /// <summary>
        /// Clears both error markers and validity flags before checking. GoTo checks only the site
        /// as optional, Update also requires a list, and Delete checks the list as optional. Any
        /// other action runs no checks, so the page passes.
        /// </summary>
        protected override bool OnValidate()
        {
            _validSiteURL = true;
            HideK2Error(_k2TxtSPList);

            _validList = true;
            HideK2Error(_k2TxtSPSiteURL);

            switch (_listAndLibraryWizardDefintion.SelectedAction)
            {
                case ActionTypes.GoTo:
                    IsValidSite(false);
                    break;
                case ActionTypes.Update:
                    IsValidSite(false);
                    IsValidList(true);
                    break;
                case ActionTypes.Delete:
                    IsValidSite(false);
                    IsValidList(false);
                    break;
            }
            return IsValidPage();
        }

        /// <summary>
        /// Unsubscribes the handlers and disposes the dialog and both textboxes. The resource
        /// manager and validation references are nulled even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.lblSetupDesignTimeValues != null)
                {
                    this.lblSetupDesignTimeValues.MouseDown -= new MouseButtonEventHandler(lblSetupDesignTimeValues_MouseDown);
                }
                if (_browserDialog != null)
                {
                    this._browserDialog.CancelClicked -= new EventHandler(browserDialog_CancelClicked);
                }
                this.Loaded -= new System.Windows.RoutedEventHandler(this.SettingsPage_Loaded);
                if (this.btnTestSiteURL != null)
                {
                    this.btnTestSiteURL.Click -= new RoutedEventHandler(this.btnTestSiteURL_Click);
                }

                if (this._btnBrowse != null)
                {
                    this._btnBrowse.Click -= new RoutedEventHandler(this._btnBrowse_Click);
                }

                if (this._browserDialog != null)
                {
                    this._browserDialog.Dispose();
                    this._browserDialog = null;
                }
                if (this._k2TxtSPList != null)
                {
                    this._k2TxtSPList.Dispose();
                    this._k2TxtSPList = null;
                }
                if (this._k2TxtSPSiteURL != null)
                {
                    this._k2TxtSPSiteURL.Dispose();
                    this._k2TxtSPSiteURL = null;
                }
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
                if (this._sharePointValidation != null)
                {
                    _sharePointValidation.Dispose();
                }
            }
            _resMngr = null;
            this._sharePointValidation = null;
            base.Dispose(disposing);
        }

        #region Events
        /// <summary>
        /// InitPageControls runs again on every load. Focus and selected text go to the site box,
        /// and the tab order puts the site before the list.
        /// </summary>
        private void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            InitPageControls();
            _k2TxtSPSiteURL.Focus();
            _k2TxtSPSiteURL.SelectAll();

            _k2TxtSPSiteURL.TabIndex = 1;
            _k2TxtSPList.TabIndex = 2;
        }

        /// <summary>
        /// Tests the connection with the site textbox's design-time value, not its runtime field.
        /// </summary>
        private void btnTestSiteURL_Click(object sender, RoutedEventArgs e)
        {
            WizardHelper.TestConnection(base.Wizard, _k2TxtSPSiteURL.DesignTimeValue, _wizardData.GlobalCredentialCache);
        }

        /// <summary>
        /// The dialog opens only when the site passes validation as required. It writes the chosen
        /// list into _k2TxtSPList through ResultField, and ReturnSelectedObject keeps SelectedList
        /// available for OnDeactivate. The field is not cleared here, so OnDeactivate can still
        /// read it.
        /// </summary>
        private void _btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            if (IsValidSite(true))
            {
                try
                {
                    _browserDialog = new DialogWindow(PropertyWizard.Host);
                    _browserDialog.Type = BrowserType.AllLists;
                    _browserDialog.SiteURL = SharePointValidation.GetSharePointSite(_k2TxtSPSiteURL, _listAndLibraryWizardDefintion.DesignTimeSiteURL);
                    _browserDialog.CredentialCache = _wizardData.GlobalCredentialCache;
                    _browserDialog.ResultField = _k2TxtSPList;
                    _browserDialog.ViewHidden = false;
                    _browserDialog.ReturnSelectedObject = true;
                    _browserDialog.CancelClicked += new EventHandler(browserDialog_CancelClicked);
                    _browserDialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    // A failure opening or running the dialog marks the site as invalid until
                    // OnValidate resets the flag.
                    ShowK2Error(_k2TxtSPSiteURL, ex.Message);
                    _validSiteURL = false;
                }
                finally
                {
                    // Refreshes the design-time link, because validation during browsing can
                    // change the stored design-time site.
                    SetDesignTimeEditValue();
                    if (_browserDialog != null)
                    {
                        _browserDialog.Dispose();
                    }
                }
            }
        }
		
		private void browserDialog_CancelClicked(object sender, System.EventArgs e)
		{
            _browserDialogCanceled = true;
		}

        /// <summary>
        /// Lets the user edit the design-time site through a by-ref scratch copy, then stores a
        /// clone back on the definition.
        /// </summary>
        void lblSetupDesignTimeValues_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _tmpK2Field = _listAndLibraryWizardDefintion.DesignTimeSiteURL;
            SharePointValidation.EditSharePointSite(_k2TxtSPSiteURL, ref _tmpK2Field);

            _listAndLibraryWizardDefintion.DesignTimeSiteURL = _tmpK2Field.Clone<K2Field>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Removes previously added controls first, so a rebuild after an action change does not
        /// try to add elements that already have a parent in the grid, which WPF rejects.
        /// </summary>
        private void InitPageLayout()
        {
            if (grdMain.Children.Contains(_k2TxtSPSiteURL))
            {
                grdMain.Children.Remove(_k2TxtSPSiteURL);
                grdMain.Children.Remove(_btnSPSiteURL);
                grdMain.Children.Remove(_lblList);
                grdMain.Children.Remove(_k2TxtSPList);
                grdMain.Children.Remove(_btnSPList);
            }
            if (grdMain.Children.Contains(_btnBrowse))
            {
                grdMain.Children.Remove(_btnBrowse);
            }

            // The site textbox and its context button sit in row 0 at columns 1 and 3; the list
            // label, textbox and button sit in row 2 at columns 0, 1 and 3.
            Grid.SetColumn(_k2TxtSPSiteURL, 1);
            grdMain.Children.Add(_k2TxtSPSiteURL);

            Grid.SetColumn(_btnSPSiteURL, 3);
            grdMain.Children.Add(_btnSPSiteURL);
            _btnSPSiteURL.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            _k2TxtSPSiteURL.ContextBrowserButton = _btnSPSiteURL;

            Grid.SetColumn(_lblList, 0);
            Grid.SetRow(_lblList, 2);
            grdMain.Children.Add(_lblList);

            Grid.SetColumn(_k2TxtSPList, 1);
            Grid.SetRow(_k2TxtSPList, 2);
            grdMain.Children.Add(_k2TxtSPList);

            Grid.SetColumn(_btnSPList, 3);
            Grid.SetRow(_btnSPList, 2);
            grdMain.Children.Add(_btnSPList);
            _btnSPList.Style = (Style)FindResource("K2ContextBrowserButtonStyle");
            _k2TxtSPList.ContextBrowserButton = _btnSPList;
            // Only Update and Delete get a browse button (row 2, column 5); GoTo instead relabels
            // the list row as the place to save the list name.
            if (!_listAndLibraryWizardDefintion.SelectedAction.Equals(ActionTypes.GoTo))
            {
                _lblList.Content = Resource.labelSPList;

                _btnBrowse.Content = SPSharedResources.btnBrowse;
                Grid.SetColumn(_btnBrowse, 5);
                Grid.SetRow(_btnBrowse, 2);
                grdMain.Children.Add(_btnBrowse);
            }
            else
            {
                _lblList.Content = Resource.labelSaveListNameTo;
            }
        }

        /// <summary>
        /// For GoTo, the list textbox accepts a single data or XML field and no typed input; other
        /// actions allow typed text and multiple parts.
        /// </summary>
        private void InitPageControls()
        {
            Shared.SetK2TextboxProperties(_k2TxtSPSiteURL, true);
            var value = _listAndLibraryWizardDefintion.SelectedAction;

            if (value.Equals(ActionTypes.GoTo))
            {
                Shared.SetK2TextboxProperties(_k2TxtSPList, false, FieldFilters.DataAndXMLFieldParts);
                _k2TxtSPList.AllowUserInput = false;
                _k2TxtSPList.SingleField = true;
            }
            else
            {
                _k2TxtSPList.AllowUserInput = true;
                _k2TxtSPList.SingleField = false;
                Shared.SetK2TextboxProperties(_k2TxtSPList, true);
            }
            lblSharePointSiteUrl.Content = SPSharedResources.labelSharePointSiteUrl;

            lblSetupDesignTimeValues.Cursor = System.Windows.Input.Cursors.Hand;
            SetDesignTimeEditValue();
            
            value = _listAndLibraryWizardDefintion.SelectedAction;
            // Sets the title, info text and help index for each action; other values leave them
            // unchanged.
            switch (value)
            {
                case ActionTypes.GoTo:
                    this.PageHelpIndex = "06060";

                    this.TitleBarContent = Resource.labelSettingsPageTitle_Create;
                    this.InfoBarContent = Resource.InfoSettingsPage_Create;
                    this.PageHelpIndex = "14003";
                    break;
                case ActionTypes.Update:

                    this.TitleBarContent = Resource.labelSettingsPageTitle_Update;
                    this.InfoBarContent = Resource.InfoSettingsPage_Update;
                    this.PageHelpIndex = "14006";

                    break;
                case ActionTypes.Delete:

                    this.TitleBarContent = Resource.labelSettingsPageTitle_Delete;
                    this.InfoBarContent = Resource.InfoSettingsPage_Delete;
                    this.PageHelpIndex = "14009";

                    break;
            }
        }

        /// <summary>
        /// Reloads both textboxes from the event item, which OnDeactivate keeps up to date.
        /// </summary>
        private void PopulatePage()
        {
            _k2TxtSPSiteURL.K2Field = EventItem.SPSiteURL;
            _k2TxtSPList.K2Field = EventItem.SPList;
        }

        /// <summary>
        /// The link is shown and enabled only when the design-time site or the design-time list has
        /// a value; otherwise it is blank and disabled.
        /// </summary>
        private void SetDesignTimeEditValue()
        {
            lblSetupDesignTimeValues.Text = "";
            lblSetupDesignTimeValues.IsEnabled = false;

            if (!_listAndLibraryWizardDefintion.DesignTimeSiteURL.DesignTimeValue.Equals("") || !_listAndLibraryWizardDefintion.DesignTimeListName.DesignTimeValue.Equals(""))
            {
                lblSetupDesignTimeValues.IsEnabled = true;
                lblSetupDesignTimeValues.TextDecorations = TextDecorations.Underline;
                lblSetupDesignTimeValues.Text = SPSharedResources.labelSetupDesignTimeValues;
            }
        }

        /// <summary>
        /// isRequired is false from OnValidate and true from the browse button. Any result other
        /// than OK counts as failure and leaves the definition's design-time site unchanged; on OK,
        /// the possibly updated value is stored.
        /// </summary>
        private bool IsValidSite(bool isRequired)
        {
            _tmpDesignTimeSite = _listAndLibraryWizardDefintion.DesignTimeSiteURL;
            StandardValidation.GetFormattedUri(_k2TxtSPSiteURL, out _errorMessage);
            if (!SharePointValidation.EvaluateDesignTimeSharePointSite(_k2TxtSPSiteURL, ref _tmpDesignTimeSite, isRequired).Equals(ModalWindowButtonTypes.OK))
            {
                ShowK2Error(_k2TxtSPSiteURL, SharePointValidation.ErrorMessage);
                _validSiteURL = false;
                return false;
            }

            _listAndLibraryWizardDefintion.DesignTimeSiteURL = _tmpDesignTimeSite;
            return true;
        }

        /// <summary>
        /// Validates the site and list together and routes each returned error to the matching
        /// textbox by its error type.
        /// </summary>
        private bool IsValidList(bool isRequired)
        {
            var errors = new List<global::SourceCode.Workflow.Wizards.SharePoint.Common.SharePointValidation.SharePointEvaluationError>();

            _tmpDesignTimeSite = _listAndLibraryWizardDefintion.DesignTimeSiteURL;
            _tmpDesignTimeDocLib = _listAndLibraryWizardDefintion.DesignTimeListName;
            if (!SharePointValidation.EvaluateDesignTimeSharePointList(_k2TxtSPSiteURL, ref _tmpDesignTimeSite, _k2TxtSPList, ref _tmpDesignTimeDocLib, isRequired, BrowserType.AllLists, out errors).Equals(ModalWindowButtonTypes.OK))
            {
                // If the evaluation is not OK but returns no errors, execution falls through,
                // stores the scratch values and returns true.
                if (!errors.Count.Equals(0))
                {
                    foreach (var error in errors)
                    {
                        switch (error.SharePointErrorType)
                        {
                            case SharePointValidation.eSharePointErrorType.SharePointSite:
                                ShowK2Error(_k2TxtSPSiteURL, error.ErrorMessage);
                                _validSiteURL = false;
                                break;
                            case SharePointValidation.eSharePointErrorType.SharePointList:
                                ShowK2Error(_k2TxtSPList, error.ErrorMessage);
                                _validList = false;
                                break;
                        }
                    }
                    return false;
                }
            }

            // Both design-time values are written back only on the paths that reach here, so the
            // definition reflects what the evaluation settled on.
            _listAndLibraryWizardDefintion.DesignTimeSiteURL = _tmpDesignTimeSite;
            _listAndLibraryWizardDefintion.DesignTimeListName = _tmpDesignTimeDocLib;
            return true;
        }

        /// <summary>
        /// The page is valid only when neither the site check nor the list check has failed since
        /// the last reset.
        /// </summary>
        private bool IsValidPage()
        {
            return _validSiteURL && _validList;
        }

        /// <summary>
        /// Records the action first, so a later activation with the same action only repopulates.
        /// Layout must come before control setup, because the setup configures the controls that
        /// the layout places.
        /// </summary>
        public void InitPage()
        {
            _state = _listAndLibraryWizardDefintion.SelectedAction;
            InitializeResources();
            InitPageLayout();
            InitPageControls();
            PopulatePage();
        }

        /// <summary>
        /// Empties both textboxes but leaves the event item and the design-time values on the
        /// definition as they are.
        /// </summary>
        public void ClearData()
        {
            _k2TxtSPSiteURL.Clear();
            _k2TxtSPList.Clear();
        }

        #region Localization
        /// <summary>
        /// Applies the localized resources through the lazily created manager; it is called from
        /// the plugin-context setup and from every rebuild.
        /// </summary>
        private void InitializeResources()
        {
            ResMngr.InitializeResources(this);
        }
        #endregion
        #endregion
    }
    #endregion
}
